using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Zennenex.POS.Branching.Model;
 
namespace Zennenex.LegacyInventory.Model
{
    /// <summary>
    /// Explosion rule for wares (foods) in point of sale systems. Manufactured item is related to a ware,
    /// but the ware is NOT related directly to the item to be managed in legacy inventory system. Instead,
    /// each ware through its child entry in this table is related to a little pile of items in inventory.
    /// </summary>
    public class WareFormula 
    {
        #region Propeties
        /// <summary>
        /// Column attributes bind these properties to existing table columns, so a property can be
        /// renamed freely but the attribute text must stay as the table has it.
        /// </summary>
        [Column("WARE_FORMULA_NEW_ID")]
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// Each row ties one ware on one menu to one item from one source inventory; a ware made of
        /// several items needs several rows.
        /// </summary>
        [Column("MENU_ID")]
        public int MenuId { get; set; }
        [Column("WARE_ID")]
        public int WareId { get; set; }
        [Column("ITEM_ID")]
        public int ItemId { get; set; }
        [Column("SOURCE_INVENTORY_ID")]
        public int SourceInventoryId { get; set; }
        /// <summary>
        /// This quantity holds whole numbers only; SecondaryQuantity is the one that can carry a
        /// fraction.
        /// </summary>
        [Column("ITEM_PRIMARY_QUANTITY_IN")]
        public int PrimaryQuantity { get; set; }
        [Column("ITEM_SECONDARY_QUANTITY_FL")]
        public double SecondaryQuantity { get; set; }
        #endregion
        #region Relational Properties
        public virtual Inventory SourceInventory { get; set; }
        public virtual Item Item { get; set; }
        public virtual Menu Menu { get; set; }
        public virtual Ware WARE { get; set; }
        #endregion
    }
}
