using NLog;
using NLog.Targets;
using Rensavio.Logging.Standard.BusinessObjects.Interfaces;
using System.Text;

namespace Rensavio.Logging.Standard.BusinessServices.Implementation
{
    /// <summary>
    /// This sends mail through an NLog MailTarget and does not implement IEmailNotification.
    /// </summary>
    public class EmailNotification
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        public void SendNotification(ILogInfo logInfo)
        {
            var errorEmailTarget = LogManager.Configuration.FindTargetByName("ErrorEmail");
            
            MailTarget mailTarget = new MailTarget();
            // If the target is missing, a Fatal entry is logged and a blank MailTarget is used.
            if (errorEmailTarget != null)
            {
                if (errorEmailTarget is MailTarget)
                    mailTarget = errorEmailTarget as MailTarget;
            }
            else
            {
                _logger.Fatal("No Email sender Found in Config for notification Email");
            }
            SetTarget(mailTarget, logInfo);

            // The alert goes to the mail target alone, so the global NLog configuration stays; the
            // message is just a trigger, because the target body overrides it. A blank target that
            // no configuration has initialised sends nothing.
            mailTarget.WriteAsyncLogEvent(LogEventInfo.Create(LogLevel.Debug, _logger.Name, "Message").WithContinuation(exception => { }));
        }
        public void SetTarget(MailTarget target, ILogInfo logInfo)
        {
            target.Name = "Mailing";
            target.Subject = logInfo.Subject;
            StringBuilder body = new StringBuilder();
            body.AppendLine($"Class Name : {logInfo.ClassName}");
            body.AppendLine($"Method Name : {logInfo.MethodName}");
            body.AppendLine($"Arguments : {logInfo.Arguments}");
            body.AppendLine($"Exception Message : {logInfo.Message}");
            body.AppendLine($"Exception StackTrace : {logInfo.StackTrace}");
            target.Body = body.ToString();
        }
    }
}
