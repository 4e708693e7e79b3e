namespace Zennenex.POS.PrintController
{
    /// <summary>
    /// What a print strategy prints: the invoice, and whether it goes straight to the printer.
    /// </summary>
    public class PrintContext
    {
        public int FactureId { get; set; }
        public bool IsDirectPrint { get; set; }
    }
}
