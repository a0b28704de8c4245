/*
 * Sends an exception alert by writing one event straight to the NLog target named "ErrorEmail" in
 * the active configuration. SendNotification looks up that target and fills its name, subject and
 * body from the log record through SetTarget. It then writes a Debug event to the target, and the
 * fixed body replaces that event's text. When no such target exists, only a Fatal entry is logged
 * and nothing is written.
 */
using NLog;
using NLog.Targets;
using Rensavio.Logging.Standard.BusinessObjects.Interfaces;
using Rensavio.Logging.Standard.BusinessServices.Interfaces;
using System.Text;

namespace Rensavio.Logging.Standard.BusinessServices.Implementation
{
    public class NlogEmailNotification : IEmailNotification
    {
        public void SendNotification(ILogInfo logInfo)
        {
            Logger logger = LogManager.GetCurrentClassLogger();
            var errorEmailTarget = LogManager.Configuration.FindTargetByName("ErrorEmail");
            MailTarget mailTarget = new MailTarget();
            if (errorEmailTarget != null)
            {
                // If ErrorEmail is not a MailTarget, the new, unconfigured MailTarget is filled
                // and written instead.
                if (errorEmailTarget is MailTarget)
                    mailTarget = errorEmailTarget as MailTarget;

                SetTarget(mailTarget, logInfo);

                // The alert goes to the mail target alone; the global NLog configuration stays.
                mailTarget.WriteAsyncLogEvent(LogEventInfo.Create(LogLevel.Debug, logger.Name, "Message").WithContinuation(exception => { }));
            }
            else
            {
                logger.Fatal("No Email sender Found in Config for notification Email");
            }
        }
        /// <summary>
        /// This changes the configured target object itself, so later events written to that target
        /// reuse this subject and body until the next call.
        /// </summary>
        private void SetTarget(MailTarget target, ILogInfo logInfo)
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
