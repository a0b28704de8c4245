/*
 * A WCF contract for a remote notification service: client registration and activation,
 * per-channel activation, and sending a message. The exception notifier calls only
 * SendNotification, and passes every argument positionally.
 */
using System.ServiceModel;

namespace Rensavio.Logging.Standard.ExternalServiceContracts
{
    [ServiceContract]
    public interface INotificationSenderService
    {
        [OperationContract]
        string RegisterClient(string clientAppJson);

        [OperationContract]
        bool UpdateClientActivationStatus(string clientApiKey, bool status);

        [OperationContract]
        bool UpdateClientChannelActivationStatus(string clientApiKey, string channelType, bool channelStatus);

        [OperationContract]
        bool SendNotification(string clientApiKey, string toAddresses, string subject, string body, bool isBodyHtml, string messageTypeId,byte[] file = null, string fileNamewithExtension = null, string ccTo = null, string bccTo = null, string environment = "Local");
    }
}
