/*
 * Maps a purchase return header, with its own serial number and its rows in
 * ReturnPurchaseFactureContainer. PurchaseFactureId and the PurchaseFacture navigation are
 * optional, so a return can be saved without pointing at any purchase invoice. The constructor
 * fills the row collection so a new return can take rows before saving. The Branch and save-state
 * properties carry no Column attribute, so Entity Framework maps them by their property names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zennenex.LegacyInventory.Model
{
    public class ReturnPurchaseFacture
    {
        public ReturnPurchaseFacture()
        {
            ReturnPurchaseFactureContainers = new HashSet<ReturnPurchaseFactureContainer>();
        }

        [Column("RETURN_PURCHASE_FACTURE_ID")]
        [Key]
        public int Id { get; set; }

        [Column("FINANCIAL_YEAR_ID")]
        public int FinancialYearId { get; set; }

        [Column("PURCHASE_FACTURE_ID")]
        public int? PurchaseFactureId { get; set; }

        [Column("RETURN_PURCHASE_FACTURE_NUMBER_IN")]
        public int SerialNumber { get; set; }

        /// <summary>
        /// This is a buyer account, where PurchaseFacture holds a seller account under
        /// SellerAccountId.
        /// </summary>
        [Column("RETURN_PURCHASE_FACTURE_BUYER_ACCOUNT_ID")]
        public int BuyerAccountId { get; set; }

        [Column("RETURN_PURCHASE_FACTURE_OWNER_ID")]
        public int OwnerUserId { get; set; }

        [Column("RETURN_PURCHASE_FACTURE_TIMEDATE_DT")]
        public DateTime? Date { get; set; }

        [Column("RETURN_PURCHASE_FACTURE_DISCOUNT_IN")]
        public int? DiscountPrice { get; set; }

        /// <summary>
        /// Nullable here, unlike PurchaseFacture.IsPaidOff, so code reading it must handle null
        /// alongside true and false.
        /// </summary>
        [Column("RETURN_PURCHASE_FACTURE_IS_PAID_BL")]
        public bool? IsPaidOff { get; set; }

        [Column("RETURN_PURCHASE_FACTURE_PAID_TIMEDATE_DT")]
        public DateTime? PayoffDate { get; set; }

        [Column("RETURN_PURCHASE_FACTURE_DESCRIPTION_VC")]
        [StringLength(2000)]
        public string Descriptions { get; set; }

        public bool IsInventorySaved { get; set; }

        public DateTime? InventorySaveDate { get; set; }

        public bool IsAccountingSaved { get; set; }

        public DateTime? AccountingSaveDate { get; set; }

        /// <summary>
        /// Null whenever PurchaseFactureId is null, because the foreign key it follows is optional.
        /// </summary>
        public virtual PurchaseFacture PurchaseFacture { get; set; }

        public int? BranchId { get; set; }

        public int? BranchEntityId { get; set; }

        public virtual ICollection<ReturnPurchaseFactureContainer> ReturnPurchaseFactureContainers { get; set; }
    }
}
