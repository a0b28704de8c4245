/*
 * Extends the log record with the thrown exception and its time.
 */
using System;

namespace Rensavio.Logging.Standard.BusinessObjects.Interfaces
{
    public interface IExceptionLog : ILogInfo
    {
        Exception Exception { get; set; }
        DateTime DateTime { get; set; }
    }
}
