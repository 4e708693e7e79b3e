/*
 * Holds one invoice row: the ware or menu item, quantity, unit price and the extras chosen for it.
 */
using System.Collections.Generic;

namespace Zennenex.POS.Model.Sales.EntityModels
{
    /// <summary>
    /// A row of an invoice (a FACTURE_CONTAINER row).
    /// </summary>
    public class FactureContainer
    {
        public int Id { get; set; }
        public int FactureId { get; set; }
        public int? RowNumber { get; set; }
        public int? WareId { get; set; }
        /// <summary>
        /// Ware and WareId are separate properties; setting one does not change the other.
        /// </summary>
        public Ware Ware { get; set; }
        public int? MenuId { get; set; }
        public double? Quantity { get; set; }
        public int? UnitPrice { get; set; }
        public string Descriptions { get; set; }
        /// <summary>
        /// Starts empty, so a row with no extras has an empty list rather than null.
        /// </summary>
        public List<FactureContainerDescription> FactureContainerDescriptions { get; set; } = new List<FactureContainerDescription>();
    }
}
