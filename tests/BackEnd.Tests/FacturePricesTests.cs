/*
 * Checks FacturePricesControler's invoice price breakdown, both computed in memory from DataTable
 * rows and stored through the database. The constructor builds three tables shaped like invoices,
 * invoice lines and line options. It also resets the controller's static rounding and accounting
 * switches, which every test shares. Compute adds an invoice row with id 1 and passes it with all
 * lines and options, so the controller itself must skip lines of other invoices. The last test
 * runs the stored-price steps on a database invoice and checks the result equals the in-memory
 * breakdown property by property.
 */
using System.Data;
using System;
using FacturePrices;
using Zennenex.POS.SettingController.Business;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("Database")]
    public class FacturePricesTests
    {
        /// <summary>
        /// Rows added here stay for the whole test, so each Compute call in a test sees every line
        /// added before it.
        /// </summary>
        private readonly DataTable factures = new DataTable(), lines = new DataTable(), options = new DataTable();

        public FacturePricesTests()
        {
            foreach (var c in new[] { "FACTURE_ID", "FACTURE_SERVICE_TAX_IN", "FACTURE_DAMPING_IN", "FACTURE_DAMPING_PRICE_IN", "FACTURE_TAX_IN", "FACTURE_EXTRA_PAYMENT_IN", "FACTURE_DELIVERY_PAYMENT_IN" })
                factures.Columns.Add(c, typeof(int));
            lines.Columns.Add("FACTURE_ID", typeof(int));
            lines.Columns.Add("FACTURE_CONTAINER_ID", typeof(int));
            lines.Columns.Add("FACTURE_CONTAINER_WARE_QUANTITY_VC", typeof(string));
            lines.Columns.Add("FACTURE_CONTAINER_WARE_PRICE_IN", typeof(int));
            options.Columns.Add("FACTURE_CONTAINER_ID", typeof(int));
            options.Columns.Add("DESCRIPTION_PRICE_IN", typeof(int));
            // These are static, so each test starts from a known state; the step of 100 matters
            // only when rounding is switched on.
            FacturePricesControler.IsAccounting = false;
            FacturePricesControler.RoundFacturePrice = false;
            FacturePricesControler.RoundFacturePriceTo = 100;
            FacturePricesControler.RoundFacturePriceType = 0;
        }

        private FacturePrices.FacturePrices Compute(int serviceTax, int discount, int discountPrice, int tax, int extra, int delivery)
        {
            // The value order follows the constructor's columns: id, service tax, percent
            // discount, fixed discount, tax, extra, delivery.
            var facture = factures.Rows.Add(1, serviceTax, discount, discountPrice, tax, extra, delivery);
            // Select() with no filter hands over every row, leaving the choice of lines to the
            // controller.
            return FacturePricesControler.GetFacturePrices(facture, lines.Select(), options.Select());
        }

        [Fact]
        public void ComputesEachStepOfTheBreakdown()
        {
            lines.Rows.Add(1, 10, "2", 400);
            options.Rows.Add(10, 25);
            lines.Rows.Add(2, 20, "1", 9999); // a line of another invoice is skipped
            options.Rows.Add(20, 7);

            // Trace: wares 2 x 400 = 800, option 25 x 2 = 50, extra 150, service 10% of 1000 =
            // 100, delivery 50, giving 1150 before tax; tax 230 brings the total to 1380.
            var prices = Compute(10, 0, 0, 20, 150, 50);

            Assert.Equal(800, prices.WareTotalPrice);
            Assert.Equal(50, prices.DescriptionTotalPrice); // option price scaled by the quantity
            Assert.Equal(150, prices.ExtraPaymentPrice);
            Assert.Equal(100, prices.ServiceTaxPrice);      // (800 + 50 + 150) * 10%
            Assert.Equal(50, prices.DeliveryPaymentPrice);
            Assert.Equal(0, prices.DiscountPrice);
            Assert.Equal(230, prices.TaxPrice);             // 1150 * 20%
            Assert.Equal(1380, prices.FactureTotalPrice);
            Assert.Equal(0, prices.FactureRoundAmount);
        }

        [Fact]
        public void PercentageDiscountBeatsTheFixedOne()
        {
            lines.Rows.Add(1, 10, "1", 1000);
            // With both set, 10% of 1000 = 100 is taken and the fixed 333 is ignored; with the
            // percentage at 0, the fixed amount applies.
            Assert.Equal(100, Compute(0, 10, 333, 0, 0, 0).DiscountPrice);
            Assert.Equal(333, Compute(0, 0, 333, 0, 0, 0).DiscountPrice);
        }

        [Fact]
        public void UnparsableQuantityCountsAsZeroForTheLineAndItsOptions()
        {
            // "two" does not parse as a number, so the line contributes nothing, and neither does
            // its 25 option.
            lines.Rows.Add(1, 10, "two", 400);
            options.Rows.Add(10, 25);
            var prices = Compute(0, 0, 0, 0, 0, 0);
            Assert.Equal(0, prices.WareTotalPrice);
            Assert.Equal(0, prices.DescriptionTotalPrice);
        }

        [Fact]
        public void AccountingModeDropsTheExtraPayment()
        {
            FacturePricesControler.IsAccounting = true;
            lines.Rows.Add(1, 10, "1", 1000);
            // Outside accounting mode, the 500 extra would make the total 1500.
            var prices = Compute(0, 0, 0, 0, 500, 0);
            Assert.Equal(0, prices.ExtraPaymentPrice);
            Assert.Equal(1000, prices.FactureTotalPrice);
        }

        [Fact]
        public void NoInvoiceRowGivesNull()
        {
            Assert.Null(FacturePricesControler.GetFacturePrices(null, lines.Select(), options.Select()));
        }

        [Theory]
        [InlineData(0, 100, 250, 200)]    // nearest: an exact half goes to the even step
        [InlineData(0, 100, 350, 400)]
        [InlineData(-1, 100, 1234, 1200)] // down
        [InlineData(1, 100, 1234, 1300)]  // up
        [InlineData(1, 100, 1200, 1200)]  // already on a step
        [InlineData(-1, 100, 1200, 1200)]
        [InlineData(0, 1, 1234, 1234)]    // step 1 leaves the total
        [InlineData(5, 100, 1234, 1234)]  // an unknown type leaves the total
        public void RoundsTheTotal(int type, int step, int total, int expected)
        {
            FacturePricesControler.RoundFacturePrice = true;
            FacturePricesControler.RoundFacturePriceType = type;
            FacturePricesControler.RoundFacturePriceTo = step;
            lines.Rows.Add(1, 10, "1", total);

            var prices = Compute(0, 0, 0, 0, 0, 0);

            Assert.Equal(expected, prices.FactureTotalPrice);
            Assert.Equal(expected - total, prices.FactureRoundAmount);
        }
    
        [Fact]
        public void StoredStepsEqualTheInMemoryBreakdown()
        {
            // SetSetting stores the value and reloads settings into the controller's static
            // switches, which the assert below checks for rounding.
            DatabaseFixture.SetSetting(PostSymbolsEnum.RoundFacturePrice, "yes");
            DatabaseFixture.SetSetting(PostSymbolsEnum.RoundFacturePriceTo, "100");
            // FACTURE_DAMPING_PRICE_IN is left out here, matching the 0 given in the in-memory row
            // below.
            int id = DatabaseFixture.Insert("INSERT INTO FACTURE (FACTURE_SERVICE_TAX_IN, FACTURE_DAMPING_IN, FACTURE_TAX_IN, FACTURE_EXTRA_PAYMENT_IN, FACTURE_DELIVERY_PAYMENT_IN) VALUES (10, 5, 9, 150, 50)");
            int line = DatabaseFixture.Insert("INSERT INTO FACTURE_CONTAINER (FACTURE_ID, WARE_ID, FACTURE_CONTAINER_WARE_QUANTITY_VC, FACTURE_CONTAINER_WARE_PRICE_IN) VALUES (@p0, 1, -3, 1234)", id);
            DatabaseFixture.Insert("INSERT INTO FACTURE_CONTAINER_DESCRIPTION (FACTURE_CONTAINER_ID, DESCRIPTION_ID, DESCRIPTION_PRICE_IN) VALUES (@p0, 1, 55)", line);
            lines.Rows.Add(id, line, "3", 1234);
            options.Rows.Add(line, 55);
            var facture = factures.Rows.Add(id, 10, 5, 0, 9, 150, 50);

            var computed = FacturePricesControler.GetFacturePrices(facture, lines.Select(), options.Select());
            Assert.True(FacturePricesControler.RoundFacturePrice);
            // A non-zero rounding amount makes sure the rounding step is actually exercised on the
            // stored path.
            Assert.NotEqual(0, computed.FactureRoundAmount);

            // Runs the stored-price steps one by one, then the single SetFacturePrice call below;
            // both must reach the same stored breakdown.
            FacturePricesControler.SetFactureBasePriceInfo(id);
            FacturePricesControler.SetFactureServiceTaxInfo(id);
            FacturePricesControler.SetFactureDiscountInfo(id);
            FacturePricesControler.SetFactureTaxInfo(id);
            FacturePricesControler.SetFactureRoundPriceInfo(id);
            AssertSamePrices(computed, FacturePricesControler.GetFacturePrices(id));
            // Zeroing two stored totals first shows that SetFacturePrice recomputes them rather
            // than keeping earlier values.
            DatabaseFixture.Sql("UPDATE FACTURE SET FACTURE_TOTAL_PRICE_IN = 0, FACTURE_TAX_PRICE_IN = 0 WHERE FACTURE_ID = @p0", id);
            FacturePricesControler.SetFacturePrice(id);
            AssertSamePrices(computed, FacturePricesControler.GetFacturePrices(id));
            // An invoice id with no row gives null, just as a null row does in memory.
            Assert.Null(FacturePricesControler.GetFacturePrices(-5));
            DatabaseFixture.Sql("UPDATE FACTURE SET FACTURE_EXTRA_PAYMENT_IN = NULL, FACTURE_DELIVERY_PAYMENT_IN = NULL WHERE FACTURE_ID = @p0", id);
            var stored = FacturePricesControler.GetFacturePrices(id);
            // NULL extra and delivery payments read back as 0, while the stored total stays as
            // computed.
            Assert.Equal(new[] { 0, 0, computed.FactureTotalPrice }, new[] { stored.ExtraPaymentPrice, stored.DeliveryPaymentPrice, stored.FactureTotalPrice });

            DatabaseFixture.SetSetting(PostSymbolsEnum.RoundFacturePriceTo, "abc");
            // A non-numeric step makes the stored rounding fail with an exception whose message
            // holds the database's conversion error text.
            var failure = Assert.Throws<Exception>(() => FacturePricesControler.SetFactureRoundPriceInfo(id));
            Assert.Contains("Conversion failed", failure.Message);
            // Puts back a step of 1 and rounding off for later tests in the collection.
            DatabaseFixture.SetSetting(PostSymbolsEnum.RoundFacturePriceTo, "1");
            DatabaseFixture.SetSetting(PostSymbolsEnum.RoundFacturePrice, "no");
        }

        private static void AssertSamePrices(FacturePrices.FacturePrices expected, FacturePrices.FacturePrices actual)
        {
            // Reflection compares every public property, so a property added to FacturePrices is
            // checked without changing this helper.
            foreach (var property in typeof(FacturePrices.FacturePrices).GetProperties())
                Assert.Equal(property.GetValue(expected), property.GetValue(actual));
        }
    }
}
