namespace Zennenex.POS.NewBusiness.Security
{
    /// <summary>
    /// The user a piece of work is done for.
    /// </summary>
    public class Session
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
    }
}
