/*
 * Hosts the two service contracts over plain HTTP on loopback and calls them through client
 * channels, checking the answers against rows each test writes. The program's own OpenHost opens
 * the handheld contract; for the console contract, a ServiceHost is built here around one
 * PPCWCFService instance. Each test takes a port from FreePort before opening, and tears down its
 * factory and host in finally so the port is released even when an assertion fails.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.ServiceModel;
using PPCServerAndroid;
using PPCServerWCFService;
using Xunit;
using static BackEnd.Tests.DatabaseFixture;

namespace BackEnd.Tests
{
    /// <summary>
    /// Under Mono, ServiceHost.Open leaves an ambient transaction on the thread that opens it, so the
    /// hosts open on a thread of their own (LongRunning), which then ends: the threads that run the
    /// tests keep their own TransactionScopes (EditFacture).
    /// </summary>
    [Collection("Database")]
    public class ServiceHostTests
    {
        private static int FreePort()
        {
            // Binding port 0 lets the operating system pick an unused loopback port; reading it
            // and then stopping the listener leaves it free for the host opened next.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void TheProgramHostsTheServiceForTheHandhelds()
        {
            string address = "http://127.0.0.1:" + FreePort() + "/PPCServiceAndroid";
            string name = "H" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // The tagged kind holds exactly one table, named with a -1 suffix, so the call
            // filtered by this kind should return one category with one table.
            int kind = Insert("INSERT INTO FACTURE_OUTPUT_KIND (FACTURE_OUTPUT_KIND_NAME_VC, FACTURE_OUTPUT_KIND_TYPE_ID) VALUES (@p0, 1)", name);
            Sql("INSERT INTO FACTURE_OUTPUT (FACTURE_OUTPUT_KIND_ID, FACTURE_OUTPUT_NAME_VC) VALUES (@p0, @p1)", kind, name + "-1");

            var host = Task.Factory.StartNew(() => PPCMonitor.Program.OpenHost(address), TaskCreationOptions.LongRunning).Result;
            var factory = new ChannelFactory<IPPCServiceAndroid>(new BasicHttpBinding(), address);
            try
            {
                var category = factory.CreateChannel().GetTableInfo("device", kind).TableCategories.Single();
                Assert.Equal(name, category.Name);
                Assert.Equal(name + "-1", category.Tables.Single().Name);
            }
            finally
            {
                // Abort drops the client at once without a graceful close, so teardown does not
                // wait on the channel.
                factory.Abort();
                host.Close();
            }
        }

        [Fact]
        public void TheConsolesContractCanBeHosted_BothLogoutsAnswer()
        {
            string address = "http://127.0.0.1:" + FreePort() + "/PPCService";
            string name = "console" + Guid.NewGuid().ToString("N");
            int userId = Insert("INSERT INTO USERS (USERS_NAME_VC, USERS_PASSWORD_VC) VALUES (@p0, 'pw')", name);
            var host = new ServiceHost(new PPCWCFService(new Zennenex.POS.NewBusiness.Security.Session { UserId = userId }), new Uri(address));
            // A ServiceHost given a ready service object needs single-instance mode, and setting
            // it here on the service's behaviour lets Open accept that instance.
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            host.AddServiceEndpoint(typeof(IPPCService), new BasicHttpBinding(), "");
            Task.Factory.StartNew(() => host.Open(), TaskCreationOptions.LongRunning).Wait();
            var factory = new ChannelFactory<IPPCService>(new BasicHttpBinding(), address);
            try
            {
                var console = factory.CreateChannel();
                Assert.True(console.Logout(name, "pw"));
                Assert.True(console.Logout());
            }
            finally
            {
                factory.Abort();
                host.Close();
            }
        }
    }
}
