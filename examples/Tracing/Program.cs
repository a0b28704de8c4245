using System;
using Rensavio.Logging.Standard;
using Rensavio.Logging.Standard.BusinessObjects.Implementation;
using Rensavio.Logging.Standard.BusinessServices.Implementation;
using Rensavio.Logging.WebApi.Standard;

namespace Tracing
{
    /// <summary>
    /// Traces one method with [Trace] and one with [TraceApi]; the second throws, so its alert goes
    /// to the notification stand-in (stubs/Servers) and the exception on to the caller. Then one
    /// alert goes out through NLog's ErrorEmail target into the pickup directory.
    /// </summary>
    public static class Program
    {
        private const string NotificationServiceUrl = "http://127.0.0.1:14332/NotificationSenderService.svc";

        [Trace(ApplicationName = "Tracing example", NotificationServiceUrl = NotificationServiceUrl,
            NotificationServiceApiKey = "example", ExceptionReceiverAddress = "alerts@example.com")]
        public static int Add(int a, int b) => a + b;

        [TraceApi(ApplicationName = "Tracing example", NotificationServiceUrl = NotificationServiceUrl,
            NotificationServiceApiKey = "example", ExceptionReceiverAddress = "alerts@example.com")]
        public static int Divide(int a, int b) => a / b;

        public static void Main()
        {
            Console.WriteLine($"Add(2, 3) = {Add(2, 3)}");
            try
            {
                Divide(1, 0);
            }
            catch (DivideByZeroException ex)
            {
                Console.WriteLine($"Divide(1, 0) threw to its caller: {ex.Message}");
            }

            System.IO.Directory.CreateDirectory(AppContext.BaseDirectory + "pickup");
            new NlogEmailNotification().SendNotification(new LogInfo
            {
                ClassName = typeof(Program).FullName, MethodName = nameof(Main), Subject = "Tracing example alert", Message = "An alert sent through NLog"
            });
            Console.WriteLine($"Log file: {AppContext.BaseDirectory}logs/trace.log; NLog mail: {AppContext.BaseDirectory}pickup");
        }
    }
}
