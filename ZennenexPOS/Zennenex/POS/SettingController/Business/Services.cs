using Zennenex.POS.SettingController.Data;

namespace Zennenex.POS.SettingController.Business
{
    /// <summary>
    /// The settings of the process, read from the database when first used; LoadSettings reads
    /// them again (the program's start calls it once the connection string is set).
    /// </summary>
    public static class Services
    {
        private static PosSettings currentSettings;
        private static PosAccountingSettings accountingSettings;

        public static PosSettings CurrentSettings
        {
            get
            {
                if (currentSettings == null)
                    LoadSettings();
                return currentSettings;
            }
        }

        public static PosAccountingSettings AccountingSettings
        {
            get
            {
                if (accountingSettings == null)
                    LoadSettings();
                return accountingSettings;
            }
        }

        public static void LoadSettings()
        {
            var repository = new SettingRepository();
            var settings = PosSettings.FromValues(repository.GetAllValues());
            var accounting = new PosAccountingSettings { ActiveFinancialYearID = repository.GetActiveFinancialYearId() };
            currentSettings = settings;
            accountingSettings = accounting;
        }

        /// <summary>
        /// Setting ids that the data layer reads one at a time.
        /// </summary>
        public static class Settings
        {
            public const int IsServiceTaxHourlyActive = (int)PostSymbolsEnum.IsServiceTaxHourlyActive;
            public const int ServiceTaxStartTime = (int)PostSymbolsEnum.ServiceTaxStartTime;
            public const int ServiceTaxEndTime = (int)PostSymbolsEnum.ServiceTaxEndTime;
        }
    }
}
