/*
 * Maps one row of a purchase invoice, tied to its header by PurchaseFactureId: an item, the
 * inventory it goes into, two quantities, a unit price and a discount. ItemId, InventoryId and
 * PurchaseFactureId are non-nullable ints, so each saved row must reference all three.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zennenex.LegacyInventory.Model
{
    public class PurchaseFactureContainer
    {
        [Key]
        [Column("PURCHASE_FACTURE_CONTAINER_ID")]
        public int Id { get; set; }

        [Column("PURCHASE_FACTURE_ID")]
        public int PurchaseFactureId { get; set; }

        /// <summary>
        /// RowNumber is a plain int, and nothing in this class keeps it unique or ordered within
        /// one header.
        /// </summary>
        [Column("ROW_NUMBER_IN")]
        public int RowNumber { get; set; }

        [Column("ITEM_ID")]
        public int ItemId { get; set; }

        [Column("INVENTORY_ID")]
        public int InventoryId { get; set; }

        [Column("ITEM_PRIMARY_QUANTITY_IN")]
        public int PrimaryQuantity { get; set; }

        /// <summary>
        /// The secondary quantity is a double while the primary one is an int, so only the
        /// secondary can hold fractions.
        /// </summary>
        [Column("ITEM_SECONDARY_QUANTITY_FL")]
        public double SecondaryQuantity { get; set; }

        [Column("ITEM_PRIMARY_UNIT_PRICE_IN")]
        public int PrimaryUnitPrice { get; set; }

        [Column("ITEM_DISCOUNT_IN")]
        public int DiscountPrice { get; set; }

        [Column("ITEM_DESCRIPTION_VC")]
        [StringLength(2000)]
        public string Descriptions { get; set; }

        public int? BranchId { get; set; }

        public int? BranchEntityId { get; set; }

        public virtual Inventory Inventory { get; set; }
        public virtual Item Item { get; set; }
        public virtual PurchaseFacture PurchaseFacture { get; set; }
    }
}
