using System.Collections.Generic;
using System.Linq;

namespace Zennenex.POS.PrintController.Strategies.Facture
{
    /// <summary>
    /// The custom invoice layout for a handheld's printer (setting PDAUsedCustomInvoice): fields
    /// separated by '|' for the handheld to place: the header, one line per ware (name with its
    /// descriptions, quantity, line total), then the discount, service, tax and total.
    /// </summary>
    public class PocketPCCustomFacturePrintStrategy : PrintStrategy
    {
        public PocketPCCustomFacturePrintStrategy(PrintContext context) : base(context)
        {
        }

        public override List<string> GetLines()
        {
            var prices = Prices;
            var lines = new List<string> { $"{Facture.Id}|{TableName}|{Facture.Date:yyyy/MM/dd HH:mm}" };
            foreach (var line in Facture.FactureContainers)
            {
                var names = new[] { line.Ware.Name }.Concat(line.FactureContainerDescriptions.Select(d => d.Description.Name));
                lines.Add($"{string.Join(" + ", names)}|{Quantity(line)}|{LineTotal(line)}");
            }
            lines.Add($"{prices.DiscountPrice}|{prices.ServiceTaxPrice}|{prices.TaxPrice}|{prices.FactureTotalPrice}");
            return lines;
        }
    }
}
