namespace Zennenex.POS.PrintController.Strategies
{
    /// <summary>
    /// A layout of an invoice for printing.
    /// </summary>
    public abstract class PrintStrategy
    {
        protected PrintContext Context { get; }

        protected PrintStrategy(PrintContext context)
        {
            Context = context;
        }
    }
}
