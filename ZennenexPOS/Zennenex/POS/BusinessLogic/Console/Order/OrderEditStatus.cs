namespace Zennenex.POS.BusinessLogic.Console.Order
{
    /// <summary>
    /// Whether a kitchen order is printed for the first time or again after an edit.
    /// </summary>
    public enum OrderEditStatus
    {
        New = 0,
        Edited = 1
    }
}
