namespace Zennenex.POS.PrintController.Strategies
{
    /// <summary>
    /// The standard invoice layout for a handheld's printer.
    /// </summary>
    public class PacketPcPrintStrategy : PrintStrategy
    {
        public PacketPcPrintStrategy(PrintContext context) : base(context)
        {
        }
    }
}
