/*
 * Turns an invoice into lines of plain text and sends them to one or more printers. The bill is
 * laid out by a print strategy, and the kitchen order and the table-change notice are built here
 * from the loaded invoice. Every method works on the invoice id held in the context given at
 * construction, and each print call loads the invoice again. Print draws the lines page by page in
 * a monospaced font, once for each printer name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using Zennenex.POS.BusinessLogic.Console.Order;
using Zennenex.POS.PrintController.Strategies;
using Zennenex.POS.SettingController.Business;
using Invoice = Zennenex.POS.BusinessLogic.Console.Invoice.Invoice;

namespace Zennenex.POS.PrintController
{
    /// <summary>
    /// Prints an invoice, its kitchen order and kitchen notices with System.Drawing.Printing: the
    /// invoice on FacturePrinterNames, the kitchen's papers on the InvoicePrinters setting
    /// (comma-separated names; none: the default printer).
    /// </summary>
    public class PrintController
    {
        /// <summary>
        /// Created once per controller; SetIsDirectPrint changes it in place, and GetContext
        /// returns this same object, so strategies built from it see the change.
        /// </summary>
        private readonly PrintContext context;

        /// <summary>
        /// The printers the next invoice prints on (PPCServerWCFService.Settings.FacturePrinterNames).
        /// </summary>
        public static string FacturePrinterNames { get; set; }

        public PrintController(int factureId)
        {
            context = new PrintContext { FactureId = factureId };
        }

        public PrintContext GetContext()
        {
            return context;
        }

        public void SetIsDirectPrint(bool isDirectPrint)
        {
            context.IsDirectPrint = isDirectPrint;
        }

        public void PrintFacture(bool isPreview)
        {
            // The bill always uses the standard handheld layout and prints on every printer named
            // in FacturePrinterNames.
            Print(FacturePrinterNames, "Invoice " + context.FactureId, new PacketPcPrintStrategy(context).GetLines());
        }

        public void PrintOrder(OrderEditStatus editStatus, bool isDirectPrint)
        {
            // Throws before anything is printed when the invoice id does not load.
            var facture = Invoice.LoadFacture(context.FactureId) ?? throw new Exception("سفارش موجود نمی باشد");
            var lines = new List<string> { editStatus == OrderEditStatus.Edited ? "EDITED ORDER" : "KITCHEN ORDER",
                $"Invoice {facture.Id}  Table: {GetTableName(facture.FactureOutputId)}", $"Date: {facture.Date:yyyy/MM/dd HH:mm}", new string('-', 32) };
            foreach (var line in facture.FactureContainers)
            {
                // Quantity prints as its absolute value, so a line stored as -2 still reads 2 x; a
                // null quantity prints 0.
                lines.Add($"{Math.Abs(line.Quantity ?? 0)} x {line.Ware.Name}");
                // Chosen description names come first, then the line's free-text Descriptions;
                // empty entries are dropped, and the indented line is added only when something
                // remains.
                var descriptions = line.FactureContainerDescriptions.Select(d => d.Description.Name).Concat(new[] { line.Descriptions }).Where(d => !string.IsNullOrEmpty(d));
                if (descriptions.Any()) lines.Add("   " + string.Join(", ", descriptions));
            }
            if (!string.IsNullOrEmpty(facture.KitchenDescription)) lines.Add(facture.KitchenDescription);
            // Kitchen papers go to the InvoicePrinters setting, not to the bill printers.
            Print(Services.CurrentSettings.InvoicePrinters, "Order " + facture.Id, lines);
        }

        /// <summary>
        /// Tells the kitchen that the invoice moved: from the table it last left to its table now.
        /// </summary>
        public void NotifyKitchenOnChangedTable(bool isDirectPrint)
        {
            var facture = Invoice.LoadFacture(context.FactureId) ?? throw new Exception("سفارش موجود نمی باشد");
            // The previous table comes from this invoice's most recently exited history row, with
            // Id breaking ties on equal exit times; with no exited row the value is null and
            // prints as an empty name.
            object from = Invoice.Scalar(@"SELECT TOP 1 FactureOutputId FROM TableServiceHistory
WHERE FactureId = @id AND ExitTime IS NOT NULL ORDER BY ExitTime DESC, Id DESC", "@id", facture.Id);
            var lines = new List<string> { "TABLE CHANGED", $"Invoice {facture.Id}",
                $"From: {GetTableName(from == null ? (int?)null : Convert.ToInt32(from))}", $"To: {GetTableName(facture.FactureOutputId)}" };
            Print(Services.CurrentSettings.InvoicePrinters, "Table " + facture.Id, lines);
        }

        /// <summary>
        /// The invoice as the strategy lays it out for a handheld, Base64-encoded.
        /// </summary>
        public string GetPrintStrategyPacketPcString64(PrintStrategy strategy)
        {
            // Joins the lines with newline and Base64-encodes their UTF-8 bytes; reading it back
            // means decoding Base64, then UTF-8, then splitting on newline.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("\n", strategy.GetLines())));
        }

        internal static string GetTableName(int? tableId)
        {
            // A null id, or a table row that is missing or has a NULL name, gives an empty string,
            // so callers can print the result directly.
            return tableId == null ? "" : Invoice.Scalar("SELECT FACTURE_OUTPUT_NAME_VC FROM FACTURE_OUTPUT WHERE FACTURE_OUTPUT_ID = @id", "@id", tableId) as string ?? "";
        }

        private static void Print(string printerNames, string documentName, List<string> lines)
        {
            // Names are split on commas, trimmed, and blanks dropped: " A, ,B " gives A and B.
            var names = (printerNames ?? "").Split(',').Select(n => n.Trim()).Where(n => n != "").ToList();
            // When no name is left, the system default printer from a new PrinterSettings is used.
            if (names.Count == 0) names.Add(new PrinterSettings().PrinterName);
            foreach (string name in names)
            {
                // StandardPrintController prints without the status dialog that a PrintDocument's
                // default controller shows.
                using (var document = new PrintDocument { DocumentName = documentName, PrintController = new StandardPrintController() })
                using (var font = new Font(FontFamily.GenericMonospace, 9))
                {
                    document.PrinterSettings.PrinterName = name;
                    // next lives outside the handler so that each PrintPage call resumes at the
                    // first line the previous page could not fit.
                    int next = 0;
                    document.PrintPage += (sender, e) =>
                    {
                        float y = e.MarginBounds.Top, height = font.GetHeight(e.Graphics);
                        // Lines are drawn while a full line height still fits above the bottom
                        // margin; a 100-unit margin area with 15-unit lines fits 6 lines per page.
                        for (; next < lines.Count && y + height <= e.MarginBounds.Bottom; next++, y += height)
                            e.Graphics.DrawString(lines[next], font, Brushes.Black, e.MarginBounds.Left, y);
                        // Setting HasMorePages while lines remain makes Print raise PrintPage
                        // again for the next page.
                        e.HasMorePages = next < lines.Count;
                    };
                    document.Print();
                }
            }
        }
    }
}
