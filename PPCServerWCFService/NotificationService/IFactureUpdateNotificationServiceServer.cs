using System.ServiceModel;
using System;
namespace PPCServerWCFService.NotificationService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NotificationService.IFactureUpdateNotificationServiceServer")]
    public interface IFactureUpdateNotificationServiceServer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFactureUpdateNotificationServiceServer/RegisterForUpdates", ReplyAction="http://tempuri.org/IFactureUpdateNotificationServiceServer/RegisterForUpdatesResponse")]
        void RegisterForUpdates(string clientAddress);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFactureUpdateNotificationServiceServer/PublishUpdate", ReplyAction="http://tempuri.org/IFactureUpdateNotificationServiceServer/PublishUpdateResponse")]
        void PublishUpdate(int factureId);
    }
}
