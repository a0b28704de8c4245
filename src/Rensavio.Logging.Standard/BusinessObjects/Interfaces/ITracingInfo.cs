/*
 * Exposes read-only tracing text, produced however an implementer chooses.
 */
namespace Rensavio.Logging.Standard.BusinessObjects.Interfaces
{
    public interface ITracingInfo
    {
        string TracingInformation { get; }
    }
}
