namespace Zennenex.POS.Entity
{
    /// <summary>
    /// A FACTURE row with the columns the service reads.
    /// </summary>
    public class FACTURE
    {
        public int FACTURE_ID { get; set; }
        public int USERS_ID { get; set; }
        public int? FACTURE_OUTPUT_DELIVEREDBY_ID { get; set; }
    }
}
