/*
 * Holds an invoice's header and its rows as plain properties: member, waiter, table, service kind,
 * amounts, flags and print counts. Almost every column is nullable, so unset values stay null.
 */
using System;
using System.Collections.Generic;
using Zennenex.POS.Model.Members.EntityModels;
using Zennenex.POS.Model.Sales.Enums;

namespace Zennenex.POS.Model.Sales.EntityModels
{
    /// <summary>
    /// A sale invoice (a FACTURE row); container quantities keep the stored sign (negative for a sale).
    /// </summary>
    public class Facture
    {
        public int Id { get; set; }
        public DateTime? Date { get; set; }
        public int? UserId { get; set; }
        public int? GarconId { get; set; }
        public int? MemberId { get; set; }
        /// <summary>
        /// Member and MemberId are separate properties; setting one does not change the other.
        /// </summary>
        public Member Member { get; set; }
        /// <summary>
        /// The saloon table (FACTURE_OUTPUT_ID); Table.ChangeTableOfFacture reads the old value to
        /// update the table left behind, then writes the new one.
        /// </summary>
        public int? FactureOutputId { get; set; }
        /// <summary>
        /// Not nullable, so it starts as InSaloon (0) when not set.
        /// </summary>
        public ServiceType ServiceKind { get; set; }
        /// <summary>
        /// Holds FactureSourceType or PaymentType ids, such as 1 for Cachier and 3 for Online.
        /// </summary>
        public int? SourceTypeId { get; set; }
        public int? DiscountSourceTypeId { get; set; }
        public int? FinancialYearId { get; set; }
        public string Descriptions { get; set; }
        public string KitchenDescription { get; set; }
        public int? GuestCount { get; set; }
        public int? TotalPrice { get; set; }
        public int? DiscountPercent { get; set; }
        public int? DiscountPrice { get; set; }
        public int? ExtraPaymentPrice { get; set; }
        public int? WareDefaultDiscountTotalPrice { get; set; }
        public int? PaidOffByBankPosPrice { get; set; }
        public int? PaidOffByCompanyCardPrice { get; set; }
        public int? EarnestMoneyPrice { get; set; }
        public int? DeliveryPaymentPrice { get; set; }
        public int? DriverSharePrice { get; set; }
        public int? Tip { get; set; }
        public double? TaxPercent { get; set; }
        public double? ServiceTaxPercent { get; set; }
        public bool? IsPaidOff { get; set; }
        public bool? IsDeleted { get; set; }
        public bool? IsDebit { get; set; }
        public bool? IsDelivered { get; set; }
        public bool? IsSavedForAccounting { get; set; }
        public bool? HasDiscountGroup { get; set; }
        public int? OrderPrintCount { get; set; }
        public int? FacturePrintCount { get; set; }
        public int? TotalPrint { get; set; }
        public byte[] RowRevision { get; set; }
        /// <summary>
        /// Starts empty, never null, so rows can be added right away.
        /// </summary>
        public List<FactureContainer> FactureContainers { get; set; } = new List<FactureContainer>();
    }
}
