using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Servers;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The stand-in servers on free loopback ports, and the API as Program and Startup build it,
    /// pointed at them.
    /// </summary>
    public class ServersFixture : WebApplicationFactory<AuthenticationManager.Api.Program>
    {
        public ServersFixture()
        {
            // Port 0 makes the server pick a free port, which is read back through Sql.Port for
            // the connection string.
            Sql = new TdsServer(0, new Database());
            SessionManagerUrl = HttpStandIns.StartSessionManager("http://127.0.0.1:0").Urls.First() + "/api/Session";
            // MailFolder is set by its initializer before this constructor body runs, so it can be
            // handed over here.
            NotificationServiceUrl = HttpStandIns.StartNotificationService("http://127.0.0.1:0", MailFolder).Urls.First() + "/NotificationSenderService.svc";
        }

        public TdsServer Sql { get; }
        public string ConnectionString => $"Server=127.0.0.1,{Sql.Port};Database=Security;User Id=security;Password=local;Encrypt=False";
        public string SessionManagerUrl { get; }
        public string NotificationServiceUrl { get; }
        public string MailFolder { get; } = Path.Combine(Path.GetTempPath(), "security-mail-" + Guid.NewGuid().ToString("N"));

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // These keys are added after the app's own configuration sources, so they take the
            // place of the values there.
            builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["UserRepository:ConnectionString"] = ConnectionString,
                ["UserService:SessionManagerApi"] = SessionManagerUrl,
                ["NotificationService:NotificationServiceUrl"] = NotificationServiceUrl
            }));
        }

        /// <summary>
        /// The text of the first message with the subject that the notification stand-in wrote for the receiver.
        /// </summary>
        public string WaitForMail(string receiver, string subject)
        {
            // Tries 100 times, 100 ms apart, so it waits about ten seconds. A file matches only if
            // it starts with the receiver and subject lines joined by "\n", and every file is read
            // again on each pass.
            for (var i = 0; i < 100; i++)
            {
                var mail = Directory.GetFiles(MailFolder).Select(File.ReadAllText).FirstOrDefault(m => m.StartsWith($"To: {receiver}\nSubject: {subject}\n"));
                if (mail != null)
                    return mail;
                Thread.Sleep(100);
            }
            throw new TimeoutException($"No mail for {receiver}");
        }
    }

    [CollectionDefinition("Servers")]
    public class ServersCollection : ICollectionFixture<ServersFixture>
    {
    }
}
