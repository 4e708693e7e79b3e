/*
 * Holds the point-of-sale settings as typed properties and builds them from the raw id-to-text map
 * read out of SETTINGS. FromValues starts from a fresh instance, so each property's initializer
 * serves as its default, and passes that default to a helper that keeps it unless the stored text
 * parses. Text treats a missing or empty value as absent. Flag, Number and Date build on Text and
 * parse with invariant culture or fixed words.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zennenex.Infrastructure.Enums;

namespace Zennenex.POS.SettingController.Business
{
    /// <summary>
    /// The settings read from the SETTINGS table. Flags are stored as 'yes'/'no'; a missing or
    /// unparsable value leaves the default given here.
    /// </summary>
    public class PosSettings
    {
        public bool ShowWPFConsole { get; set; }
        /// <summary>
        /// The initializers matter because FromValues keeps them when a row is absent or
        /// unparsable; a missing DigitalMenuUserId stays 1.
        /// </summary>
        public int DigitalMenuUserId { get; set; } = 1;
        /// <summary>
        /// Defaults to true, so only a stored 'no' turns it off.
        /// </summary>
        public bool CanEditFactureAfterPrintFacture { get; set; } = true;
        public bool IsInventoryTransactionForSaleFactureEnable { get; set; }
        public int ServicePercent0 { get; set; }
        public int DefaultMenuId { get; set; } = 1;
        public int SWaiterMenuId { get; set; } = 1;
        /// <summary>
        /// Holds comma-separated printer names; when it is empty, kitchen papers go to the default
        /// printer.
        /// </summary>
        public string InvoicePrinters { get; set; } = "";
        public bool PDAUsedCustomInvoice { get; set; }
        public bool NotifyKitchenOnChangedTable { get; set; }
        public bool PriceBasedDiscountIsActive { get; set; }
        public int PriceBasedDiscountMinPrice { get; set; }
        public int PriceBasedDiscountPercent { get; set; }
        public bool DateBasedDiscountIsActive { get; set; }
        /// <summary>
        /// Both dates stay DateTime.MinValue when their row is absent or does not parse.
        /// </summary>
        public DateTime DateBasedDiscountFromDate { get; set; } = DateTime.MinValue;
        public DateTime DateBasedDiscountToDate { get; set; } = DateTime.MinValue;
        public int DateBasedDiscountPercent { get; set; }
        public SelectDescriptionType SelectDescriptionType { get; set; } = SelectDescriptionType.All;
        public bool IsWareInventoryActive { get; set; }
        /// <summary>
        /// Defaults to true, so an absent or unreadable row leaves it on.
        /// </summary>
        public bool CanSaleFinishedWaresInPPCWCF { get; set; } = true;
        public int ResetFactureIdHour { get; set; }
        public int ResetFactureFirstNumber { get; set; } = 1;
        public bool RoundFacturePrice { get; set; }
        public int RoundFacturePriceTo { get; set; } = 1;
        public int RoundFacturePriceType { get; set; }
        public bool IsAccounting { get; set; }

        /// <summary>
        /// Missing keys never throw; every property ends with either a parsed value or its
        /// initializer.
        /// </summary>
        public static PosSettings FromValues(IDictionary<int, string> values)
        {
            var s = new PosSettings();
            s.ShowWPFConsole = Flag(values, PostSymbolsEnum.ShowWPFConsole, s.ShowWPFConsole);
            s.DigitalMenuUserId = Number(values, PostSymbolsEnum.DigitalMenuUserId, s.DigitalMenuUserId);
            s.CanEditFactureAfterPrintFacture = Flag(values, PostSymbolsEnum.CanEditFactureAfterPrintFacture, s.CanEditFactureAfterPrintFacture);
            s.IsInventoryTransactionForSaleFactureEnable = Flag(values, PostSymbolsEnum.IsInventoryTransactionForSaleFactureEnable, s.IsInventoryTransactionForSaleFactureEnable);
            s.ServicePercent0 = Number(values, PostSymbolsEnum.ServicePercent0, s.ServicePercent0);
            s.DefaultMenuId = Number(values, PostSymbolsEnum.DefaultMenuId, s.DefaultMenuId);
            s.SWaiterMenuId = Number(values, PostSymbolsEnum.SWaiterMenuId, s.SWaiterMenuId);
            s.InvoicePrinters = Text(values, PostSymbolsEnum.InvoicePrinters, s.InvoicePrinters);
            s.PDAUsedCustomInvoice = Flag(values, PostSymbolsEnum.PDAUsedCustomInvoice, s.PDAUsedCustomInvoice);
            s.NotifyKitchenOnChangedTable = Flag(values, PostSymbolsEnum.NotifyKitchenOnChangedTable, s.NotifyKitchenOnChangedTable);
            s.PriceBasedDiscountIsActive = Flag(values, PostSymbolsEnum.PriceBasedDiscountIsActive, s.PriceBasedDiscountIsActive);
            s.PriceBasedDiscountMinPrice = Number(values, PostSymbolsEnum.PriceBasedDiscountMinPrice, s.PriceBasedDiscountMinPrice);
            s.PriceBasedDiscountPercent = Number(values, PostSymbolsEnum.PriceBasedDiscountPercent, s.PriceBasedDiscountPercent);
            s.DateBasedDiscountIsActive = Flag(values, PostSymbolsEnum.DateBasedDiscountIsActive, s.DateBasedDiscountIsActive);
            s.DateBasedDiscountFromDate = Date(values, PostSymbolsEnum.DateBasedDiscountFromDate, s.DateBasedDiscountFromDate);
            s.DateBasedDiscountToDate = Date(values, PostSymbolsEnum.DateBasedDiscountToDate, s.DateBasedDiscountToDate);
            s.DateBasedDiscountPercent = Number(values, PostSymbolsEnum.DateBasedDiscountPercent, s.DateBasedDiscountPercent);
            s.IsWareInventoryActive = Flag(values, PostSymbolsEnum.IsWareInventoryActive, s.IsWareInventoryActive);
            s.CanSaleFinishedWaresInPPCWCF = Flag(values, PostSymbolsEnum.CanSaleFinishedWaresInPPCWCF, s.CanSaleFinishedWaresInPPCWCF);
            s.ResetFactureIdHour = Number(values, PostSymbolsEnum.ResetFactureIdHour, s.ResetFactureIdHour);
            s.ResetFactureFirstNumber = Number(values, PostSymbolsEnum.ResetFactureFirstNumber, s.ResetFactureFirstNumber);
            s.RoundFacturePrice = Flag(values, PostSymbolsEnum.RoundFacturePrice, s.RoundFacturePrice);
            s.RoundFacturePriceTo = Number(values, PostSymbolsEnum.RoundFacturePriceTo, s.RoundFacturePriceTo);
            s.RoundFacturePriceType = Number(values, PostSymbolsEnum.RoundFacturePriceType, s.RoundFacturePriceType);
            s.IsAccounting = Flag(values, PostSymbolsEnum.IsAccounting, s.IsAccounting);
            // Accepts an enum name or number, case-insensitively, but only a value the enum
            // defines: '99' parses, fails IsDefined and keeps All.
            if (Enum.TryParse(Text(values, PostSymbolsEnum.SelectDescriptionType, ""), true, out SelectDescriptionType type) && Enum.IsDefined(typeof(SelectDescriptionType), type))
                s.SelectDescriptionType = type;
            return s;
        }

        private static string Text(IDictionary<int, string> values, PostSymbolsEnum id, string defaultValue)
        {
            // Empty text counts as missing, so a stored empty value gives the default just as an
            // absent key does.
            return values.TryGetValue((int)id, out string value) && !string.IsNullOrEmpty(value) ? value : defaultValue;
        }

        private static bool Flag(IDictionary<int, string> values, PostSymbolsEnum id, bool defaultValue)
        {
            // Matching ignores surrounding spaces and case: ' Yes ' is true and 'NO' is false,
            // while anything else, such as 'true' or '1', keeps the default.
            string value = Text(values, id, "").Trim().ToLower();
            return value == "yes" ? true : value == "no" ? false : defaultValue;
        }

        private static int Number(IDictionary<int, string> values, PostSymbolsEnum id, int defaultValue)
        {
            // Only an invariant integer parses: '12' gives 12, while '12.5', '1,000' or a value
            // outside int's range keeps the default.
            return int.TryParse(Text(values, id, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }

        private static DateTime Date(IDictionary<int, string> values, PostSymbolsEnum id, DateTime defaultValue)
        {
            // Parsing uses invariant culture, so a slash-separated date is read month first
            // whatever the machine's culture; unparsable text keeps the default.
            return DateTime.TryParse(Text(values, id, ""), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value) ? value : defaultValue;
        }
    }
}
