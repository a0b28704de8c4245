/*
 * The details of one logged call, which both email notifiers read to build the alert's subject and
 * body.
 */
namespace Rensavio.Logging.Standard.BusinessObjects.Interfaces
{
    public interface ILogInfo
    {
        string ApplicationName { get; set; }
        string ClassName { get; set; }
        string MethodName { get; set; }
        string Arguments { get; set; }
        string Subject { get; set; }
        string Message { get; set; }
        string StackTrace { get; set; }
    }
}
