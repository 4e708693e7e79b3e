namespace Zennenex.POS.Model.Sales.Enums
{
    /// <summary>
    /// The source-type ids that stand for a way of paying; an invoice paid online can't be edited.
    /// </summary>
    public enum PaymentType
    {
        Online = 3
    }
}
