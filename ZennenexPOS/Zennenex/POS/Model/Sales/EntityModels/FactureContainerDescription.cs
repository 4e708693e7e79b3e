namespace Zennenex.POS.Model.Sales.EntityModels
{
    /// <summary>
    /// A description (an extra) chosen for an invoice row.
    /// </summary>
    public class FactureContainerDescription
    {
        public int Id { get; set; }
        public int FactureContainerId { get; set; }
        public int DescriptionId { get; set; }
        public Description Description { get; set; }
    }
}
