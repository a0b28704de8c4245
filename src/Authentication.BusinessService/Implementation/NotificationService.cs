/*
 * Sends templated emails through a remote notification service. SendNotification loads the
 * template body from a file relative to the base directory, then substitutes the placeholders in
 * both body and subject. It then opens a SOAP channel over basic HTTP to NotificationServiceUrl
 * and passes the API key, message type and optional blind-copy address. The three connection
 * properties must be set before the first send.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessObjects.Interface;
using Authentication.BusinessService.Common;
using Authentication.BusinessService.Interface;
using Rensavio.Logging.Standard.ExternalServiceContracts;
using System.ServiceModel;

namespace Authentication.BusinessService.Implementation
{
    [ExcludeFromCodeCoverage]
    public class NotificationService : INotificationService
    {
        public string NotificationServiceUrl { get; set; }
        public string NotificationServiceApiKey { get; set; }
        public string NotificationServiceMessageType { get; set; }

        public void SendNotification(string subject, string receiver, Dictionary<string, object> replacements,
            string template, string bccTo = null)
        {
            var emailTemplate = new EmailTemplate
            {
                Body = Utilities.GetContentFromJson(template),
                EmailArguments = new List<string>(),
                Subject = subject,
                Format = "html"
            };
            // Replacement has to happen before SendEmail, which sends the body and subject exactly
            // as they stand on the template.
            GenerateReplacements(emailTemplate, replacements);
            SendEmail(emailTemplate, receiver, bccTo);
        }

        private void GenerateReplacements(IEmailTemplate emailTemplate, IDictionary<string, object> replacements)
        {
            // The same map is applied to subject and body, so one placeholder key fills both.
            emailTemplate.Body = emailTemplate.Body.FindandReplace(replacements);
            emailTemplate.Subject = emailTemplate.Subject.FindandReplace(replacements);
        }

        private void SendEmail(IEmailTemplate emailTemplate, string notificationAddress, string bccTo = null)
        {
            var messageSubject = emailTemplate.Subject;
            // The only caller sets Format to "html", so this flag is true for every email sent
            // here.
            var isHtmlFormat = "html".Equals(emailTemplate.Format, System.StringComparison.OrdinalIgnoreCase);
            var serviceEndpoint = new EndpointAddress(NotificationServiceUrl);
            // A new channel factory is created and disposed for each email, so no connection state
            // is kept between sends.
            using (var channel = new ChannelFactory<INotificationSenderService>(new BasicHttpBinding(), serviceEndpoint))
            {
                var client = channel.CreateChannel();
                client.SendNotification(NotificationServiceApiKey, notificationAddress, messageSubject,
                    emailTemplate.Body, isHtmlFormat, NotificationServiceMessageType, null, null, null, bccTo, "Local");
            }
        }
    }
}
