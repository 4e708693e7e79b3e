/*
 * Gives each setting its SETTING_ID key in SETTINGS; PosSettings.FromValues casts these to int to
 * look up the raw values.
 */
namespace Zennenex.POS.SettingController.Business
{
    /// <summary>
    /// The SETTING_ID of each setting in the SETTINGS table.
    /// </summary>
    public enum PostSymbolsEnum
    {
        /// <summary>
        /// These numbers are the stored keys themselves, so changing one makes the code read a
        /// different row.
        /// </summary>
        ResetFactureIdHour = 38,
        ResetFactureFirstNumber = 39,
        ShowWPFConsole = 1001,
        DigitalMenuUserId = 1002,
        CanEditFactureAfterPrintFacture = 1003,
        IsInventoryTransactionForSaleFactureEnable = 1004,
        ServicePercent0 = 1005,
        DefaultMenuId = 1006,
        SWaiterMenuId = 1007,
        InvoicePrinters = 1008,
        PDAUsedCustomInvoice = 1009,
        NotifyKitchenOnChangedTable = 1010,
        PriceBasedDiscountIsActive = 1011,
        PriceBasedDiscountMinPrice = 1012,
        PriceBasedDiscountPercent = 1013,
        DateBasedDiscountIsActive = 1014,
        DateBasedDiscountFromDate = 1015,
        DateBasedDiscountToDate = 1016,
        DateBasedDiscountPercent = 1017,
        SelectDescriptionType = 1018,
        IsWareInventoryActive = 1019,
        /// <summary>
        /// PosSettings.FromValues does not read EnableMultiPriceForWares or AppNameForPPC.
        /// </summary>
        EnableMultiPriceForWares = 1020,
        CanSaleFinishedWaresInPPCWCF = 1021,
        AppNameForPPC = 1022,
        /// <summary>
        /// The three service-tax ids are exposed as int constants through Services.Settings.
        /// </summary>
        IsServiceTaxHourlyActive = 1029,
        ServiceTaxStartTime = 1030,
        ServiceTaxEndTime = 1031,
        RoundFacturePrice = 1040,
        RoundFacturePriceTo = 1041,
        RoundFacturePriceType = 1042,
        IsAccounting = 1043
    }
}
