/*
 * Contract for sending an email whose template file and subject are filled from a placeholder map
 * before sending.
 */
using System.Collections.Generic;

namespace Authentication.BusinessService.Interface
{
    public interface INotificationService
    {
        void SendNotification(string subject, string receiver, Dictionary<string, object> replacements,
            string template, string bccTo = null);
    }
}
