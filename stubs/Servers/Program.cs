// Starts the stand-ins for the three servers the API calls, on the loopback addresses of
// appsettings.json (SqlServerPort, SessionManagerUrl, NotificationServiceUrl, MailFolder).
using System;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json").AddCommandLine(args).Build();
            var sql = new TdsServer(settings.GetValue<int>("SqlServerPort"), new Database());
            var sessions = HttpStandIns.StartSessionManager(settings["SessionManagerUrl"]);
            var notifications = HttpStandIns.StartNotificationService(settings["NotificationServiceUrl"], settings["MailFolder"]);
            Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{sql.Port}, session manager on {sessions.Urls.First()}, " +
                $"notification service on {notifications.Urls.First()} writing to {System.IO.Path.GetFullPath(settings["MailFolder"])}");
            notifications.WaitForShutdown();
        }
    }
}
