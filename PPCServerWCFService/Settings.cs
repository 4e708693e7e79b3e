/*
 * Reads the service's addresses and printer list from appSettings, falling back to built-in
 * defaults. The static constructor loads them before any member is first used, and LoadSettings
 * can be called again to overwrite them.
 */
using System.Configuration;

namespace PPCServerWCFService
{
    /// <summary>
    /// The service's own settings, read from the program's config file (appSettings), with defaults.
    /// </summary>
    public static class Settings
    {
        public static string LicenseServerAddress { get; set; }
        public static string NotificationServiceServerAddress { get; set; }
        /// <summary>
        /// The printers invoices print on, comma-separated.
        /// </summary>
        public static string FacturePrinterNames
        {
            // The printer list lives in PrintController, and this property only forwards reads and
            // writes to it.
            get { return Zennenex.POS.PrintController.PrintController.FacturePrinterNames; }
            set { Zennenex.POS.PrintController.PrintController.FacturePrinterNames = value; }
        }

        static Settings()
        {
            LoadSettings();
        }

        public static void LoadSettings()
        {
            LicenseServerAddress = Read("LicenseServerAddress", "http://127.0.0.1:8735/LicenseServer");
            NotificationServiceServerAddress = Read("NotificationServiceServerAddress", "http://127.0.0.1:8734/FactureUpdateNotificationService");
            FacturePrinterNames = Read("FacturePrinterNames", "");
        }

        private static string Read(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            // A key set to an empty string falls back to the default, just as a missing key does.
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
