namespace PPCServerWCFService.BaseClasses
{
    /// <summary>
    /// Summarizes one facture's print counts, payoff flag and linked output id.
    /// </summary>
    public class FacturePrintAndPayoffSummary
    {
        public int FactureId { get; set; }
        public int FacturePrintCount { get; set; }
        public int TotalPrint { get; set; }
        public bool IsPaidOff { get; set; }

        public int FactureOutputId { get; set; }

        /// <summary>
        /// This property, ServiceKind and IsDebit can be set only from code in the same assembly.
        /// </summary>
        public bool IsDeleted { get; internal set; }

        public int ServiceKind { get; internal set; }

        public bool IsDebit { get; internal set; }
    }
}
