namespace Zennenex.POS.DiscountController.Interface
{
    /// <summary>
    /// Discounts on an invoice. (The service imports this namespace; it calls none of its members.)
    /// </summary>
    public interface IDiscountController
    {
    }
}
