/*
 * An extra for an invoice row, with an optional price.
 */
namespace Zennenex.POS.Model.Sales.EntityModels
{
    public class Description
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? Price { get; set; }
    }
}
