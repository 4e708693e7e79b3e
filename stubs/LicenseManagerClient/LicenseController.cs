// Stands in for the licence manager client. Its server can't be had here, so every request is
// refused: GetStatus is never Ok and no client is valid for any feature.
using Zennenex.LicenseManager.Client.Model;

namespace Zennenex.LicenseManager.Client.Business
{
    public class LicenseController
    {
        public static LicenseController Instance { get; } = new LicenseController();

        private LicenseController()
        {
        }

        public void Initialize(string serverAddress)
        {
        }

        public Response GetStatus()
        {
            return Refuse();
        }

        public Response IsClientValidForFeature(string feature, string deviceId)
        {
            return Refuse();
        }

        private static Response Refuse()
        {
            return new Response
            {
                StatusCode = StatusCode.Refused,
                HasError = true,
                Value = bool.FalseString
            };
        }
    }
}
