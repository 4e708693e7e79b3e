// Stands in for the licence manager client's reply model; the real licence server can't be had here.
namespace Zennenex.LicenseManager.Client.Model
{
    public enum StatusCode
    {
        Ok,
        Refused
    }

    public class Response
    {
        public StatusCode StatusCode { get; set; }
        public bool HasError { get; set; }
        public string Value { get; set; }
    }
}
