namespace Zennenex.POS.Model.Delivery.EntityModels
{
    /// <summary>
    /// The driver of a delivery invoice; saloon invoices have none.
    /// </summary>
    public class Driver
    {
    }
}
