/*
 * Builds the standard bill as text lines: a header, then each ware with its quantity times unit
 * price, its chosen descriptions with their prices and its free text, then the price breakdown.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zennenex.POS.PrintController.Strategies
{
    /// <summary>
    /// The standard invoice layout for a handheld's printer (and the printed bill): each line with
    /// its quantity, unit price and descriptions, then the price breakdown.
    /// </summary>
    public class PacketPcPrintStrategy : PrintStrategy
    {
        public PacketPcPrintStrategy(PrintContext context) : base(context)
        {
        }

        public override List<string> GetLines()
        {
            // The Prices property recalculates on every read, so it is read once into a local for
            // the breakdown below.
            var prices = Prices;
            var lines = new List<string> { $"Invoice {Facture.Id}", $"Table: {TableName}", $"Date: {Facture.Date:yyyy/MM/dd HH:mm}", new string('-', 32) };
            foreach (var line in Facture.FactureContainers)
            {
                lines.Add(line.Ware.Name);
                // Quantity is the absolute value, and the total includes description prices: 2 x
                // 100 with one description priced 20 prints 2 x 100 = 240.
                lines.Add($"  {Quantity(line)} x {line.UnitPrice} = {LineTotal(line)}");
                lines.AddRange(line.FactureContainerDescriptions.Select(d => $"  + {d.Description.Name} {d.Description.Price}"));
                if (!string.IsNullOrEmpty(line.Descriptions)) lines.Add("  " + line.Descriptions);
            }
            lines.Add(new string('-', 32));
            // The breakdown values come from FacturePricesControler, not from summing the lines
            // printed above.
            lines.Add($"Wares: {prices.WareTotalPrice}");
            lines.Add($"Descriptions: {prices.DescriptionTotalPrice}");
            lines.Add($"Extra payment: {prices.ExtraPaymentPrice}");
            lines.Add($"Service: {prices.ServiceTaxPrice}");
            lines.Add($"Discount: {prices.DiscountPrice}");
            lines.Add($"Tax: {prices.TaxPrice}");
            lines.Add($"Round: {prices.FactureRoundAmount}");
            lines.Add($"Total: {prices.FactureTotalPrice}");
            return lines;
        }
    }
}
