namespace Zennenex.POS.Model.Sales.Enums
{
    /// <summary>
    /// Status of a customer's message for the waiters: 1 is a new message; FromPPC tells the waiters
    /// that a handheld has dealt with (deleted) it.
    /// </summary>
    public enum MessageStatusEnum : byte
    {
        FromPPC = 2
    }
}
