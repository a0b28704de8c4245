/*
 * Delivers an alert for one log record, by WCF or NLog mail.
 */
using Rensavio.Logging.Standard.BusinessObjects.Interfaces;

namespace Rensavio.Logging.Standard.BusinessServices.Interfaces
{
    public interface IEmailNotification
    {
        void SendNotification(ILogInfo logInfo);
    }
}
