// Stand-in for the notification server, the product's other program that hears of changed invoices
// (IFactureUpdateNotificationServiceServer): a WCF service on BasicHttpBinding that records each update.
// Usage: NotificationService.exe ADDRESS RECORD_FILE; each update prints "update FACTUREID" and appends that line to RECORD_FILE.
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;

namespace NotificationService
{
    [ServiceContract(Name = "IFactureUpdateNotificationServiceServer", Namespace = "http://tempuri.org/")]
    public interface IFactureUpdateNotificationServiceServer
    {
        [OperationContract]
        void PublishUpdate(int factureId);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class NotificationServer : IFactureUpdateNotificationServiceServer
    {
        private readonly string recordFile;

        public NotificationServer(string recordFile)
        {
            this.recordFile = recordFile;
        }

        public void PublishUpdate(int factureId)
        {
            string line = "update " + factureId;
            Console.WriteLine(line);
            File.AppendAllText(recordFile, line + Environment.NewLine);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new ServiceHost(new NotificationServer(args[1]), new Uri(args[0]));
            host.AddServiceEndpoint(typeof(IFactureUpdateNotificationServiceServer), new BasicHttpBinding(), "");
            host.Open();
            Console.WriteLine("notification server listening at " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
