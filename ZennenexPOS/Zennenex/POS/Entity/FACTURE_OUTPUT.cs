namespace Zennenex.POS.Entity
{
    /// <summary>
    /// A FACTURE_OUTPUT row (a table of the saloon) with its state.
    /// </summary>
    public class FACTURE_OUTPUT
    {
        public int FACTURE_OUTPUT_ID { get; set; }
        public int? FactureOutputState { get; set; }
    }
}
