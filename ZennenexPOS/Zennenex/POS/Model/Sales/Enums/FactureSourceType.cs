namespace Zennenex.POS.Model.Sales.Enums
{
    /// <summary>
    /// FACTURE.SOURCE_TYPE_ID: where an invoice was taken (NULL when unknown).
    /// </summary>
    public enum FactureSourceType
    {
        Cachier = 1
    }
}
