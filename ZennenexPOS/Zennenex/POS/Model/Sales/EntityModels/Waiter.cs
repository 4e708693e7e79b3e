namespace Zennenex.POS.Model.Sales.EntityModels
{
    /// <summary>
    /// A waiter (garcon) and the user account behind it.
    /// </summary>
    public class Waiter
    {
        public int UserId { get; set; }
    }
}
