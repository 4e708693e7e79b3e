/*
 * Starts the handheld service from the config file. Main reads the connection string and the
 * listening address, then Configure pushes the connection string into the data libraries, binds
 * the services and copies the price-rounding settings. OpenHost then exposes PPCServiceAndroid
 * over plain HTTP. Configure runs before the host opens, so no request can arrive before the
 * libraries are set.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using FacturePrices;
using PPCServerAndroid;
using Zennenex.Infrastructure.BusinessLogic;
using Zennenex.Infrastructure.DependencyInjection;
using Zennenex.POS.SettingController.Business;
using Zennenex.Utility;

namespace PPCMonitor
{
    /// <summary>
    /// PPCMonitor.exe: reads its config, sets up the libraries and hosts PPCServiceAndroid for the
    /// handhelds until it is stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // A missing ConnectionString key leaves the connection string empty.
            Configure(ConfigFileUtility.GetStringValue("ConnectionString", ""));
            // Without the key, the service listens on the loopback address at port 8733.
            string address = ConfigFileUtility.GetStringValue("ServiceAddress", "http://127.0.0.1:8733/PPCServiceAndroid");
            OpenHost(address);
            Console.WriteLine("PPCServiceAndroid listening at " + address);
            // The returned host is not kept. The main thread sleeps forever so the process, and
            // with it the open host, stays alive until it is killed.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Sets what the libraries read: the connection string, the services of the DI container,
        /// the settings and the price settings.
        /// </summary>
        public static void Configure(string connectionString)
        {
            ConnectionUtility.ConnectionString = connectionString;
            FacturePricesControler.ConnectionString = connectionString;
            ServiceBindings.Register(DIContainer.Current.Kernel);
            Services.LoadSettings();
            // These four assignments must follow LoadSettings, because they read
            // Services.CurrentSettings.
            FacturePricesControler.RoundFacturePrice = Services.CurrentSettings.RoundFacturePrice;
            FacturePricesControler.RoundFacturePriceTo = Services.CurrentSettings.RoundFacturePriceTo;
            FacturePricesControler.RoundFacturePriceType = Services.CurrentSettings.RoundFacturePriceType;
            FacturePricesControler.IsAccounting = Services.CurrentSettings.IsAccounting;
        }

        public static ServiceHost OpenHost(string address)
        {
            // Buffered BasicHttpBinding requires MaxBufferSize to equal MaxReceivedMessageSize, so
            // both are raised together. The reader quotas below lift the limits on array and
            // string length inside those messages.
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            var host = new ServiceHost(typeof(PPCServiceAndroid), new Uri(address));
            // The empty relative address puts the endpoint at the base address itself.
            host.AddServiceEndpoint(typeof(IPPCServiceAndroid), binding, "");
            // Faults sent back to the handhelds carry the exception details.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }
    }
}
