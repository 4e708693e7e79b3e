namespace Zennenex.Infrastructure.Enums
{
    /// <summary>
    /// Which descriptions a menu offers for a ware: all of them, those of its category, or those
    /// chosen for the ware itself.
    /// </summary>
    public enum SelectDescriptionType
    {
        All = 1,
        Category = 2,
        WareExtended = 3
    }
}
