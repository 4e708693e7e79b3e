namespace Zennenex.POS.PrintController.Strategies.Facture
{
    /// <summary>
    /// The custom invoice layout for a handheld's printer (setting PDAUsedCustomInvoice).
    /// </summary>
    public class PocketPCCustomFacturePrintStrategy : PrintStrategy
    {
        public PocketPCCustomFacturePrintStrategy(PrintContext context) : base(context)
        {
        }
    }
}
