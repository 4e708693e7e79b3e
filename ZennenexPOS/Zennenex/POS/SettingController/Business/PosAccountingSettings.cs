namespace Zennenex.POS.SettingController.Business
{
    public class PosAccountingSettings
    {
        /// <summary>
        /// The active FINANCIAL_YEAR's id, 0 when none is active.
        /// </summary>
        public int ActiveFinancialYearID { get; set; }
    }
}
