/*
 * Marks a point in a traced method's run; OnException adds a subject.
 */
namespace Rensavio.Logging.Standard.BusinessObjects.Enumerator
{
    public enum LogType
    {
        OnEntry,
        OnSuccess,
        OnException,
        OnExit
    }
}
