/*
 * Maps one row of a purchase return, shaped like PurchaseFactureContainer and tied to its header
 * by the non-nullable ReturnPurchaseFactureId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zennenex.LegacyInventory.Model
{
    public class ReturnPurchaseFactureContainer
    {
        [Column("RETURN_PURCHASE_FACTURE_CONTAINER_ID")]
        [Key]
        public int Id { get; set; }

        [Column("RETURN_PURCHASE_FACTURE_ID")]
        public int ReturnPurchaseFactureId { get; set; }

        [Column("ROW_NUMBER_IN")]
        public int RowNumber { get; set; }

        [Column("ITEM_ID")]
        public int ItemId { get; set; }

        /// <summary>
        /// Nullable, unlike the InventoryId of a purchase row, so a returned row may name no
        /// inventory, and its Inventory navigation is then null.
        /// </summary>
        [Column("INVENTORY_ID")]
        public int? InventoryId { get; set; }

        [Column("ITEM_PRIMARY_QUANTITY_IN")]
        public int PrimaryQuantity { get; set; }

        [Column("ITEM_SECONDARY_QUANTITY_FL")]
        public double SecondaryQuantity { get; set; }

        [Column("ITEM_PRIMARY_UNIT_PRICE_IN")]
        public int PrimaryUnitPrice { get; set; }

        [Column("ITEM_DISCOUNT_IN")]
        public int DiscountPrice { get; set; }

        /// <summary>
        /// StringLength(2000) sizes the column, and validation rejects a description of 2001
        /// characters or more.
        /// </summary>
        [Column("ITEM_DESCRIPTION_VC")]
        [StringLength(2000)]
        public string Descriptions { get; set; }

        public int? BranchId { get; set; }

        public int? BranchEntityId { get; set; }

        public virtual Inventory Inventory { get; set; }
        public virtual Item Item { get; set; }
        public virtual ReturnPurchaseFacture ReturnPurchaseFacture { get; set; }
    }
}
