// Stands in for the licence manager client. Its server can't be had here, so every request is
// refused: GetStatus is never Ok and no client is valid for any feature.
using Zennenex.LicenseManager.Client.Model;

namespace Zennenex.LicenseManager.Client.Business
{
    public class LicenseController
    {
        public static LicenseController Instance { get; } = new LicenseController();

        public string ServerAddress { get; private set; }

        private LicenseController()
        {
        }

        public void Initialize(string serverAddress)
        {
            ServerAddress = serverAddress;
        }

        public Response GetStatus()
        {
            return Refuse();
        }

        public Response IsClientValidForFeature(string feature, string deviceId)
        {
            return Refuse();
        }

        private Response Refuse()
        {
            return new Response
            {
                StatusCode = StatusCode.Refused,
                HasError = true,
                Value = bool.FalseString,
                Message = "The licence server refused the request (address: " + (ServerAddress ?? "not set") + ")."
            };
        }
    }
}
