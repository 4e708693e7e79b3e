namespace Zennenex.POS.Model.Sales.Enums
{
    /// <summary>
    /// FACTURE_SERVICE_KIND_IN: how an invoice is served.
    /// </summary>
    public enum ServiceType
    {
        InSaloon = 0
    }
}
