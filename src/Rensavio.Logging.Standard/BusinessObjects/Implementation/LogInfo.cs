/*
 * A mutable record of one logged call: where it ran, a note about its arguments, the error message
 * and stack trace, and the subject line for the alert mail.
 */
using Rensavio.Logging.Standard.BusinessObjects.Interfaces;

namespace Rensavio.Logging.Standard.BusinessObjects.Implementation
{
    public class LogInfo : ILogInfo
    {
        public string ApplicationName { get; set; }
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        public string Arguments { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string MessageType { get; set; }
    }
}
