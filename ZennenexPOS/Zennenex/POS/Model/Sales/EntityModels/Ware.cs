/*
 * Holds a ware's tax flags, tax percent and category discount; nullable flags stay null when
 * unset.
 */
namespace Zennenex.POS.Model.Sales.EntityModels
{
    public class Ware
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool? IsActive { get; set; }
        public bool? UseFactureServiceTax { get; set; }
        public bool? UseFactureTax { get; set; }
        public double? TaxPercent { get; set; }
        public bool? UseWareTransactions { get; set; }
        public double? DefaultWareCategoryDiscountPercent { get; set; }
    }
}
