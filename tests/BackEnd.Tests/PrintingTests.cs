/*
 * Tests printing, settling, moving and reserving orders, each on an order that NewOrder writes
 * straight to the database. Printed output is checked by WaitForPdf, which polls the PDF folders
 * for files newer than a start time and reads their text with pdftotext. Every test therefore
 * takes its start time just before the call that prints. Settings are switched through WithSetting
 * from the database fixture, and results are read back through GetTableStatus and the FACTURE
 * columns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PPCServerAndroid;
using PPCServerWCFService;
using Xunit;
using Zennenex.POS.BusinessLogic.Console.Invoice;
using Zennenex.POS.BusinessLogic.Console.Order;
using Zennenex.POS.SettingController.Business;
using static BackEnd.Tests.DatabaseFixture;

namespace BackEnd.Tests
{
    /// <summary>
    /// Printing (to the CUPS printer "PDF", whose jobs land as PDFs in ~/PDF), settling, moving and binding orders.
    /// </summary>
    [Collection("Database")]
    public class PrintingTests
    {
        /// <summary>An open order of 2 x ware (price 1000) with a description (price 100) on a new busy table of a new category.</summary>
        public static (int factureId, int tableId, int kindId, string ware) NewOrder(int total = 2200)
        {
            // The mask clears the sign bit, so the number carries no minus sign.
            string tag = (Guid.NewGuid().GetHashCode() & int.MaxValue).ToString(); // digits: a PDF's text may join "ff" into one glyph
            int kindId = Insert("INSERT INTO FACTURE_OUTPUT_KIND (FACTURE_OUTPUT_KIND_NAME_VC, FACTURE_OUTPUT_KIND_TYPE_ID) VALUES (@p0, 1)", "Hall" + tag);
            int tableId = Insert("INSERT INTO FACTURE_OUTPUT (FACTURE_OUTPUT_KIND_ID, FACTURE_OUTPUT_NAME_VC) VALUES (@p0, @p1)", kindId, "T" + tag);
            int wareId = Insert("INSERT INTO WARE (WARE_NAME_VC) VALUES (@p0)", "Kebab" + tag);
            int descriptionId = Insert("INSERT INTO [DESCRIPTION] (DESCRIPTION_VC, DESCRIPTION_PRICE_IN) VALUES (@p0, 100)", "Spicy" + tag);
            // Totals are ware 2 x 1000 = 2000 and description 2 x 100 = 200, with a stored total
            // of 2200 by default; passing another total changes only FACTURE_TOTAL_PRICE_IN.
            int factureId = Insert(@"INSERT INTO FACTURE (USERS_ID, FACTURE_OUTPUT_ID, FACTURE_TIMEDATE_DT, FACTURE_WARE_TOTAL_PRICE_IN,
                FACTURE_DESCRIPTIION_TOTAL_PRICE_IN, FACTURE_TOTAL_PRICE_IN) VALUES (1, @p0, GETDATE(), 2000, 200, @p1)", tableId, total);
            int containerId = Insert(@"INSERT INTO FACTURE_CONTAINER (FACTURE_ID, FACTURE_CONTAINER_ROW, WARE_ID, FACTURE_CONTAINER_WARE_QUANTITY_VC,
                FACTURE_CONTAINER_WARE_PRICE_IN) VALUES (@p0, 1, @p1, -2, 1000)", factureId, wareId);
            Sql("INSERT INTO FACTURE_CONTAINER_DESCRIPTION (FACTURE_CONTAINER_ID, DESCRIPTION_ID) VALUES (@p0, @p1)", containerId, descriptionId);
            // Opens a service-history entry for the table and order, with no exit time.
            Sql("INSERT INTO TableServiceHistory (FactureOutputId, FactureId, EnterTime) VALUES (@p0, @p1, GETDATE())", tableId, factureId);
            // The ware name is returned because tests match printed text against it.
            return (factureId, tableId, kindId, "Kebab" + tag);
        }

        /// <summary>Waits (bounded) for a PDF printed from now on whose text holds every given text.</summary>
        public static string WaitForPdf(DateTime since, params string[] texts)
        {
            // Output is looked for under $HOME/PDF, or /root/PDF when HOME is unset, and in the
            // anonymous spool folder.
            string[] folders = { Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", "PDF"), "/var/spool/cups-pdf/ANONYMOUS" };
            // Up to 60 rounds, 500 ms apart, about 30 seconds in all before giving up.
            for (int i = 0; i < 60; i++, Thread.Sleep(500))
            {
                // since is UTC like the write times, and one second of slack keeps a file written
                // in the same second as since.
                foreach (var file in folders.Where(Directory.Exists).SelectMany(f => Directory.GetFiles(f, "*.pdf")).Where(f => File.GetLastWriteTimeUtc(f) >= since.AddSeconds(-1)))
                {
                    var process = Process.Start(new ProcessStartInfo("pdftotext", $"\"{file}\" -") { RedirectStandardOutput = true, UseShellExecute = false });
                    string text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // The first file holding every text wins, so PDFs from other tests in the same
                    // folders are passed over.
                    if (texts.All(text.Contains)) return text;
                }
            }
            throw new Exception("no PDF shows " + string.Join(", ", texts));
        }

        [Fact]
        public void PrintAndPayOffFacture_PrintsTheInvoice_SettlesIt_AndFreesTheTable()
        {
            var order = NewOrder();
            var since = DateTime.UtcNow;
            // Prints to the printer named PDF and settles with pay-off user 7 and no bank amount.
            Assert.True(new PPCServiceAndroid().PrintAndPayOffFacture("dev", order.tableId, true, true, 7, 0, "PDF", 0));
            // The line shows 2 units at 1000 next to the order total of 2200, which includes the
            // description's 200.
            string text = WaitForPdf(since, "Invoice " + order.factureId, order.ware, "2 x 1000 = 2200", "Total: 2200");
            Assert.Contains("Spicy", text);
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT FACTURE_PAYOFF_BL FROM FACTURE WHERE FACTURE_ID = @p0", order.factureId)));
            Assert.Equal(7, Convert.ToInt32(Sql("SELECT FACTURE_PAYOFF_USER_ID FROM FACTURE WHERE FACTURE_ID = @p0", order.factureId)));
            // Both print counters, last and total, read 1 after the single print.
            Assert.Equal("1 1", Sql("SELECT CAST(FACTURE_LAST_PRINT_NO_IN AS nvarchar(9)) + ' ' + CAST(FACTURE_Total_PRINT_NO_IN AS nvarchar(9)) FROM FACTURE WHERE FACTURE_ID = @p0", order.factureId));
            Assert.Equal(0, new PPCWCFService(null).GetTableStatus(order.tableId));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT FactureOutputState FROM FACTURE_OUTPUT WHERE FACTURE_OUTPUT_ID = @p0", order.tableId)));
        }

        [Fact]
        public void PayOff_ByBankPos_TakesItsAmount_OrTheWholeTotal()
        {
            int bankId = Insert("INSERT INTO BANK_POS (BANK_POS_NAME_VC) VALUES ('Bank')");
            var withAmount = NewOrder();
            var whole = NewOrder(3300);
            var service = new PPCServiceAndroid();
            // A bank amount of 700 is stored as given, while 0 stores the order's whole total,
            // 3300 for the second order; neither call prints, so the print counter stays 0.
            service.PrintAndPayOffFacture("dev", withAmount.tableId, false, true, 1, bankId, "", 700);
            service.PrintAndPayOffFacture("dev", whole.tableId, false, true, 1, bankId, "", 0);
            Assert.Equal(700, Convert.ToInt32(Sql("SELECT FACTURE_BANK_POS_PRICE_IN FROM FACTURE WHERE FACTURE_ID = @p0", withAmount.factureId)));
            Assert.Equal(3300, Convert.ToInt32(Sql("SELECT FACTURE_BANK_POS_PRICE_IN FROM FACTURE WHERE FACTURE_ID = @p0", whole.factureId)));
            Assert.Equal(bankId, Convert.ToInt32(Sql("SELECT BANK_POS_ID FROM FACTURE WHERE FACTURE_ID = @p0", whole.factureId)));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT FACTURE_LAST_PRINT_NO_IN FROM FACTURE WHERE FACTURE_ID = @p0", whole.factureId)));
        }

        [Fact]
        public void PrintAndPayOffFacture_RefusesAChangedOrder_AndAnUnknownTable()
        {
            var order = NewOrder();
            // The RowRevision taken before the update goes stale once the row changes; settling
            // with it throws and leaves the order unpaid, while the fresh value settles it.
            var stale = (byte[])Sql("SELECT RowRevision FROM FACTURE WHERE FACTURE_ID = @p0", order.factureId);
            Sql("UPDATE FACTURE SET FACTURE_DESCRIPTION_VC = 'changed' WHERE FACTURE_ID = @p0", order.factureId);
            var service = new PPCWCFService(null);
            Assert.Throws<Exception>(() => service.PrintAndPayOffFacture(order.tableId, false, true, 1, 0, "", 0, stale));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT FACTURE_PAYOFF_BL FROM FACTURE WHERE FACTURE_ID = @p0", order.factureId)));
            var current = (byte[])Sql("SELECT RowRevision FROM FACTURE WHERE FACTURE_ID = @p0", order.factureId);
            Assert.True(service.PrintAndPayOffFacture(order.tableId, false, true, 1, 0, "", 0, current));
            // A table id with no order also makes the call throw.
            Assert.Throws<Exception>(() => service.PrintAndPayOffFacture(-5, true, true, 1, 0, "PDF", 0, null));
        }

        [Fact]
        public void PrintOrder_PrintsTheKitchenOrder_NewThenEdited()
        {
            var order = NewOrder();
            // Kitchen prints go to PDF only inside this block.
            WithSetting(PostSymbolsEnum.InvoicePrinters, "PDF", () =>
            {
                var since = DateTime.UtcNow;
                Assert.True(new PPCServiceAndroid().PrintOrder("dev", order.tableId, false));
                WaitForPdf(since, "KITCHEN ORDER", "2 x " + order.ware);
                // A history row of version 1 makes the order read as Edited, and the second print
                // carries the edited heading.
                Sql("INSERT INTO FACTURE_HISTORY (FACTURE_ID, FACTURE_HISTORY_VERSION_IN) VALUES (@p0, 1)", order.factureId);
                Assert.Equal(OrderEditStatus.Edited, Invoice.GetOrderEditStatus(order.factureId));
                since = DateTime.UtcNow;
                new PPCServiceAndroid().PrintOrder("dev", order.tableId, true);
                WaitForPdf(since, "EDITED ORDER", order.ware);
            });
            // Both prints are counted, so the order print number ends at 2.
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT FACTURE_ORDER_PRINT_NO_IN FROM FACTURE WHERE FACTURE_ID = @p0", order.factureId)));
        }

        [Fact]
        public void GetPrintOrderStringOnPacket_LaysOutTheInvoice_ByEitherStrategy()
        {
            var order = NewOrder();
            // The packet is UTF-8 text encoded in Base64.
            string Packet() => Encoding.UTF8.GetString(Convert.FromBase64String(new PPCWCFService(null).GetPrintOrderStringOnPacket(order.tableId)));
            WithSetting(PostSymbolsEnum.PDAUsedCustomInvoice, "no", () =>
            {
                string text = Packet();
                Assert.Contains("Invoice " + order.factureId, text);
                Assert.Contains("2 x 1000 = 2200", text);
                Assert.Contains("Total: 2200", text);
            });
            // The custom layout's second line joins ware and description names, quantity and
            // total; Substring(5) drops "Kebab" to leave the tag, so the description reads Spicy
            // followed by the same digits.
            WithSetting(PostSymbolsEnum.PDAUsedCustomInvoice, "yes", () => Assert.Equal(order.ware + " + Spicy" + order.ware.Substring(5) + "|2|2200", Packet().Split('\n')[1]));
        }

        [Fact]
        public void ChangeTableOfFacture_MovesTheOrder_BothTablesFollow_AndTheKitchenIsTold()
        {
            var order = NewOrder();
            var target = NewOrder();
            // The target table has its own order, but its service history is closed before the
            // move.
            Sql("UPDATE TableServiceHistory SET ExitTime = GETDATE() WHERE FactureOutputId = @p0", target.tableId);
            string from = (string)Sql("SELECT FACTURE_OUTPUT_NAME_VC FROM FACTURE_OUTPUT WHERE FACTURE_OUTPUT_ID = @p0", order.tableId);
            string to = (string)Sql("SELECT FACTURE_OUTPUT_NAME_VC FROM FACTURE_OUTPUT WHERE FACTURE_OUTPUT_ID = @p0", target.tableId);
            WithSetting(PostSymbolsEnum.InvoicePrinters, "PDF", () => WithSetting(PostSymbolsEnum.NotifyKitchenOnChangedTable, "yes", () =>
            {
                var since = DateTime.UtcNow;
                // With kitchen notice on, the move prints a slip naming the old and the new table.
                Assert.True(new PPCServiceAndroid().ChangeTableOfFacture("dev", order.factureId, target.tableId));
                WaitForPdf(since, "TABLE CHANGED", "From: " + from, "To: " + to);
            }));
            var service = new PPCWCFService(null);
            Assert.Equal(target.tableId, Convert.ToInt32(Sql("SELECT FACTURE_OUTPUT_ID FROM FACTURE WHERE FACTURE_ID = @p0", order.factureId)));
            // After the move the source table reads free (0) and the target busy (1).
            Assert.Equal(0, service.GetTableStatus(order.tableId));
            Assert.Equal(1, service.GetTableStatus(target.tableId));
        }

        [Fact]
        public void BindFactureToReserve_TakesTheEarnestMoney_AndTheReservationIsDone()
        {
            var order = NewOrder();
            // A reservation with 5000 earnest money; binding copies the amount to the order and
            // marks the reservation done, while the table stays busy.
            int reserveId = Insert("INSERT INTO RESERVATION (RESERVATION_RESERVER_NAME_VC, RESERVATION_EARNEST_MONEY_IN) VALUES ('Guest', 5000)");
            Assert.True(new PPCServiceAndroid().BindFactureToReserve("dev", order.factureId, reserveId));
            Assert.Equal(5000, Convert.ToInt32(Sql("SELECT FACTURE_EARNEST_MONEY_IN FROM FACTURE WHERE FACTURE_ID = @p0 AND RESERVATION_ID = @p1", order.factureId, reserveId)));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT RESERVATION_IS_DONE_BL FROM RESERVATION WHERE RESERVATION_ID = @p0", reserveId)));
            Assert.Equal(1, new PPCWCFService(null).GetTableStatus(order.tableId));
        }
    }
}
