using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using PPCServerAndroid;
using Xunit;
using static BackEnd.Tests.DatabaseFixture;

namespace BackEnd.Tests
{
    [Collection("Database")]
    public class ServiceHostTests
    {
        [Fact]
        public void TheProgramHostsTheServiceForTheHandhelds()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/PPCServiceAndroid";
            listener.Stop();
            string name = "H" + Guid.NewGuid().ToString("N").Substring(0, 10);
            int kind = Insert("INSERT INTO FACTURE_OUTPUT_KIND (FACTURE_OUTPUT_KIND_NAME_VC, FACTURE_OUTPUT_KIND_TYPE_ID) VALUES (@p0, 1)", name);
            Sql("INSERT INTO FACTURE_OUTPUT (FACTURE_OUTPUT_KIND_ID, FACTURE_OUTPUT_NAME_VC) VALUES (@p0, @p1)", kind, name + "-1");

            var host = PPCMonitor.Program.OpenHost(address);
            var factory = new ChannelFactory<IPPCServiceAndroid>(new BasicHttpBinding(), address);
            try
            {
                var category = factory.CreateChannel().GetTableInfo("device", kind).TableCategories.Single();
                Assert.Equal(name, category.Name);
                Assert.Equal(name + "-1", category.Tables.Single().Name);
            }
            finally
            {
                factory.Abort();
                host.Close();
            }
        }
    }
}
