/*
 * Sends an exception alert through a remote WCF notification service over a basic HTTP binding.
 * SendNotification formats the record's class, method, arguments, message and stack trace into a
 * plain-text body, one labelled line each. Send then opens a channel factory on
 * NotificationServiceUrl and calls the remote SendNotification with the API key and
 * ExceptionReceiverAddress. These properties must be set before a call, but the message type falls
 * back to "EXCEPTION" when unset.
 */
using Rensavio.Logging.Standard.BusinessObjects.Interfaces;
using Rensavio.Logging.Standard.BusinessServices.Interfaces;
using Rensavio.Logging.Standard.ExternalServiceContracts;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

namespace Rensavio.Logging.Standard.BusinessServices.Implementation
{
    public class BasicEmailNotification: IEmailNotification
    {
        public string NotificationServiceUrl { get; set; }
        public string NotificationServiceApiKey { get; set; }
        public string NotificationServiceMessageType { get; set; }
        public string ExceptionReceiverAddress { get; set; }
        public void SendNotification(ILogInfo logInfo)
        {
            StringBuilder body = new StringBuilder();
            body.AppendLine("Class Name : " + logInfo.ClassName);
            body.AppendLine("Method Name : " + logInfo.MethodName);
            body.AppendLine("Arguments : " + logInfo.Arguments);
            body.AppendLine("Exception Message : " + logInfo.Message);
            body.AppendLine("Exception StackTrace : " + logInfo.StackTrace);
            Send(ExceptionReceiverAddress, logInfo.Subject, body.ToString());
        }
        private void Send(string to, string subject, string body)
        {
            var myBinding = new BasicHttpBinding();
            var myEndpoint = new EndpointAddress(NotificationServiceUrl);

            using (var myChannelFactory = new ChannelFactory<INotificationSenderService>(myBinding, myEndpoint))
            {
                var wcfClient = myChannelFactory.CreateChannel();
                // The arguments are positional: isBodyHtml is false; the file, its name, cc and
                // bcc are null; and the environment is "Local".
                wcfClient.SendNotification(NotificationServiceApiKey, to, subject, body, false,
                    NotificationServiceMessageType ?? "EXCEPTION", null, null, null, null, "Local");
            }
        }
    }
}
