/*
 * Tests the tracing aspects by calling their hooks directly, as a woven method would, and checks
 * the text they log and the alert mail they send. They also check that two notification classes
 * mail through an NLog target named ErrorEmail. Each test instance replaces NLog's global
 * configuration with one that holds only an in-memory target, so log entries can be asserted as
 * plain strings. PickupDirectory then adds the mail target to that configuration, and the mail is
 * written as files rather than sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Targets;
using PostSharp.Aspects;
using Rensavio.Logging.Standard;
using Rensavio.Logging.Standard.BusinessObjects.Implementation;
using Rensavio.Logging.Standard.BusinessServices.Implementation;
using Rensavio.Logging.WebApi.Standard;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The tracing aspects driven through their hooks, and the NLog alert mail; they share NLog's
    /// configuration, so they run in the one collection.
    /// </summary>
    [Collection("Servers")]
    public class TracingTests
    {
        private readonly ServersFixture _servers;
        /// <summary>
        /// The layout makes each captured entry read like "Info still logged", and the collection
        /// asserts below match such whole entries exactly.
        /// </summary>
        private readonly MemoryTarget _memory = new MemoryTarget("memory") { Layout = "${level} ${message}" };

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a fresh memory
        /// target and a configuration that drops any ErrorEmail target an earlier test added.
        /// </summary>
        public TracingTests(ServersFixture servers)
        {
            _servers = servers;
            var configuration = new LoggingConfiguration();
            configuration.AddRuleForAllLevels(_memory);
            LogManager.Configuration = configuration;
        }

        /// <summary>
        /// Public, because GetMethod(string) only finds public methods; this is the method the
        /// aspects are told they wrap.
        /// </summary>
        public static int Divide(int a, int b) => a / b;

        private static MethodExecutionArgs Args(params object[] arguments) => new MethodExecutionArgs(typeof(TracingTests).GetMethod(nameof(Divide)), arguments);

        [Theory]
        [InlineData(typeof(TraceAttribute))]
        [InlineData(typeof(TraceApiAttribute))]
        public void Trace_LogsEntryAndSuccess_AndAlertsOnException(Type attributeType)
        {
            // The cast requires TraceApiAttribute to be TraceAttribute or derive from it.
            var aspect = (TraceAttribute)Activator.CreateInstance(attributeType);
            aspect.ApplicationName = "App" + attributeType.Name;
            aspect.NotificationServiceUrl = _servers.NotificationServiceUrl;
            // Each theory case gets its own receiver address, so WaitForMail picks up only that
            // case's alert.
            aspect.ExceptionReceiverAddress = attributeType.Name + "@example.com";
            var args = Args(6, 3);

            // The hooks run in woven order, and ReturnValue is set before OnSuccess so it can log
            // "ReturnValue : 2" (6 / 3).
            aspect.OnEntry(args);
            args.ReturnValue = Divide(6, 3);
            aspect.OnSuccess(args);
            aspect.OnExit(args);

            var log = string.Join("\n", _memory.Logs);
            Assert.Contains("OnEntry : Divide", log);
            Assert.Contains("Arguments : System.Int32 : 6 ,System.Int32 : 3", log);
            Assert.Contains("ReturnValue : 2", log);
            Assert.Contains("OnExit : Divide", log);

            // A non-primitive argument is expected to be logged by its ToString, which for
            // MemoryStream is its type name.
            aspect.OnEntry(Args(new MemoryStream(), 0));
            Assert.Contains("Arguments : System.IO.MemoryStream : System.IO.MemoryStream ,System.Int32 : 0", string.Join("\n", _memory.Logs));

            args = Args(1, 0);
            // Assert.Throws hands back the real exception, so its Message is the text the alert
            // must contain.
            args.Exception = Assert.Throws<DivideByZeroException>(() => Divide(1, 0));
            aspect.OnException(args);
            var alert = _servers.WaitForMail(aspect.ExceptionReceiverAddress, $"App{attributeType.Name} has got exception in method-Divide");
            Assert.Contains("Method Name : Divide", alert);
            Assert.Contains("Exception Message : " + args.Exception.Message, alert);
        }

        /// <summary>
        /// No rule routes to the added target, so ordinary log calls never reach it, and
        /// ReconfigExistingLoggers applies the change to loggers already created.
        /// </summary>
        private static string PickupDirectory(bool withErrorEmail)
        {
            var directory = Directory.CreateTempSubdirectory().FullName;
            if (withErrorEmail)
            {
                LogManager.Configuration.AddTarget(new MailTarget("ErrorEmail")
                {
                    From = "app@example.com", To = "alerts@example.com",
                    DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = directory
                });
                LogManager.ReconfigExistingLoggers();
            }
            return directory;
        }

        /// <summary>
        /// Single fails unless exactly one mail exists. The text after the first blank line is
        /// decoded from Base64, and the raw mail is kept too, so both headers and body can be
        /// asserted.
        /// </summary>
        private static string Mail(string directory)
        {
            var mail = File.ReadAllText(Directory.GetFiles(directory).Single());
            var body = mail.Substring(mail.IndexOf("\r\n\r\n", StringComparison.Ordinal));
            return mail + Encoding.UTF8.GetString(Convert.FromBase64String(body.Trim()));
        }

        [Fact]
        public void NlogEmailNotification_MailsThroughErrorEmail_OrLogsFatal()
        {
            var logInfo = new LogInfo { ClassName = "Some.Class", MethodName = "Run", Message = "it failed", Subject = "Alert one" };
            // Without an ErrorEmail target, nothing is written and a Fatal entry is logged
            // instead.
            var missing = PickupDirectory(false);
            new NlogEmailNotification().SendNotification(logInfo);
            Assert.Empty(Directory.GetFiles(missing));
            Assert.Contains("Fatal No Email sender Found in Config for notification Email", _memory.Logs);

            var directory = PickupDirectory(true);
            new NlogEmailNotification().SendNotification(logInfo);
            var mail = Mail(directory);
            Assert.Contains("Subject: Alert one", mail);
            Assert.Contains("Class Name : Some.Class", mail);
            Assert.Contains("Method Name : Run", mail);
            Assert.Contains("Exception Message : it failed", mail);

            // A second send adds a second file, and later logging must still reach the memory
            // target.
            new NlogEmailNotification().SendNotification(logInfo);
            LogManager.GetLogger("After").Info("still logged");
            Assert.Equal(2, Directory.GetFiles(directory).Length);
            Assert.Contains("Info still logged", _memory.Logs);
        }

        [Fact]
        public void EmailNotification_MailsThroughErrorEmail()
        {
            // EmailNotification is expected to use the same ErrorEmail route as
            // NlogEmailNotification.
            var directory = PickupDirectory(true);
            new EmailNotification().SendNotification(new LogInfo { ClassName = "Other.Class", MethodName = "Go", Message = "broken", Subject = "Alert two" });

            var mail = Mail(directory);
            Assert.Contains("Subject: Alert two", mail);
            Assert.Contains("Method Name : Go", mail);
            Assert.Contains("Exception Message : broken", mail);
            LogManager.GetLogger("After").Info("still logged");
            Assert.Contains("Info still logged", _memory.Logs);
        }
    }
}
