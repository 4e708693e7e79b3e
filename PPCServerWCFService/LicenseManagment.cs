/*
 * Checks a device against a license server through the shared LicenseController singleton, loading
 * Settings before the controller is initialized with the server address.
 */
using Zennenex.LicenseManager.Client.Business;
using Zennenex.LicenseManager.Client.Model;

namespace PPCServerWCFService
{
    public class LicenseManagment
    {
        #region Methods
        public bool IsClinetValid(string deviceId)
        {
            var controller = LicenseController.Instance;
            // Settings are loaded before Initialize reads LicenseServerAddress from them.
            Settings.LoadSettings();
            controller.Initialize(Settings.LicenseServerAddress);
            var status = controller.GetStatus();
            if (status.StatusCode == Zennenex.LicenseManager.Client.Model.StatusCode.Ok)
            {
                var result = controller.IsClientValidForFeature("PPC", deviceId);
            }
            // Returns true exactly when the server status is Ok.
            return (status.StatusCode == Zennenex.LicenseManager.Client.Model.StatusCode.Ok);
           
        }

        /// <summary>
        /// Points the shared controller at NotificationServiceServerAddress and queries its status.
        /// </summary>
        public static void ManageLicense()
        {
            var controller = LicenseController.Instance;
            controller.Initialize(Settings.NotificationServiceServerAddress);
            var status = controller.GetStatus();
          
        }
        #endregion
    }
}
