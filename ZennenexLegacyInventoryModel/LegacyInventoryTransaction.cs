using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema; 

namespace Zennenex.LegacyInventory.Model
{
    /// <summary>
    /// Record of an inventory transaction for legacy inventory system.
    /// </summary>
    public class LegacyInventoryTransaction
    {
        #region Properties
        /// <summary>
        /// With no Column attributes here, mapped column names follow the property names, so
        /// renaming a property also renames its column.
        /// </summary>
        public int InventoryId { get; set; }
        public int ItemId { get; set; }
        public DateTime Date { get; set; }
        public Double Quantity { get; set; }
        public Double UnitPrice { get; set; }
        #endregion
    }
}
