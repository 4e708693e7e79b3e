namespace PPCServerWCFService.BaseClasses
{
    /// <summary>
    /// Holds an output's integer id and integer state, both publicly settable.
    /// </summary>
    public class FactureOutput
    {
        public int FactureOutputId { get; set; }
        public int FactureOutputState { get; set; }
    }
}
