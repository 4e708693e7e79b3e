/*
 * Maps a purchase invoice header to its table through data annotations. Its rows live in
 * PurchaseFactureContainer, any returns against it in ReturnPurchaseFacture, and it also links to
 * ItemRequest entries. Properties with a Column attribute bind to that column. The Inventory,
 * Accounting and Branch properties have none, so Entity Framework maps them by their own names.
 * The constructor fills both HashSet collections so a new header can take rows before saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zennenex.LegacyInventory.Model
{
    public class PurchaseFacture
    {
        public PurchaseFacture()
        {
            // ItemRequests is not set here, so on a new instance it stays null until it is
            // assigned or loaded.
            PurchaseFactureContainers = new HashSet<PurchaseFactureContainer>();
            ReturnPurchaseFactureContainers = new HashSet<ReturnPurchaseFacture>();
        }

        [Key]
        [Column("PURCHASE_FACTURE_ID")]
        public int Id { get; set; }

        [Column("FINANCIAL_YEAR_ID")]
        public int FinancialYearId { get; set; }

        [Column("PURCHASE_FACTURE_NUMBER_IN")]
        public int SerialNumber { get; set; }

        [Column("PURCHASE_FACTURE_TIMEDATE_DT")]
        public DateTime? Date { get; set; }

        [Column("PURCHASE_FACTURE_OWNER_ID")]
        public int OwnerUserId { get; set; }

        [Column("PURCHASE_FACTURE_SELLER_ACCOUNT_ID")]
        public int SellerAccountId { get; set; }

        /// <summary>
        /// Nullable, unlike the non-nullable per-row DiscountPrice in PurchaseFactureContainer, so
        /// a header can hold no discount at all.
        /// </summary>
        [Column("PURCHASE_FACTURE_DISCOUNT_IN")]
        public int? DiscountPrice { get; set; }

        [Column("PURCHASE_FACTURE_IS_PAID_BL")]
        public bool IsPaidOff { get; set; }

        [Column("PURCHASE_FACTURE_PAID_TIMEDATE_DT")]
        public DateTime? PayOffDate { get; set; }

        [Column("PURCHASE_FACTURE_DESCRIPTION_VC")]
        [StringLength(2000)]
        public string Descriptions { get; set; }

        public bool IsInventorySaved { get; set; }

        public DateTime? InventorySaveDate { get; set; }

        public bool IsAccountingSaved { get; set; }

        public DateTime? AccountingSaveDate { get; set; }

        public int? BranchId { get; set; }

        public int? BranchEntityId { get; set; }

        public virtual ICollection<PurchaseFactureContainer> PurchaseFactureContainers { get; set; }

        public virtual ICollection<ReturnPurchaseFacture> ReturnPurchaseFactureContainers { get; set; }

        public virtual ICollection<ItemRequest> ItemRequests { get; set; }
    }
}
