using System;
using System.ServiceModel;
using PPCServerWCFService.NotificationService;
using Zennenex.Utility.LogManager;

namespace PPCServerWCFService
{
    /// <summary>
    /// Tells the notification server that an invoice changed; a failure is logged, not thrown, since
    /// the invoice is already saved.
    /// </summary>
    public static class NotificationServiceSender
    {
        public static void NotifyFactureUpdate(int factureId)
        {
            var factory = new ChannelFactory<IFactureUpdateNotificationServiceServer>(new BasicHttpBinding(), new EndpointAddress(Settings.NotificationServiceServerAddress));
            try
            {
                factory.CreateChannel().PublishUpdate(factureId);
                factory.Close();
            }
            catch (Exception ex)
            {
                factory.Abort();
                Logger.SaveError(ex, typeof(NotificationServiceSender), System.Reflection.MethodBase.GetCurrentMethod());
            }
        }
    }
}
