/*
 * Pairs a facture dataset with a member dataset as one settable object.
 */
namespace PPCServerWCFService.BaseClasses
{
    public class Facture
    {
        public DatasetFacture DatasetFacture { get; set; }
        public DataSetMember DataSetMember { get; set; }
    }
}
