// Stand-ins for the two HTTP services the API calls: the session manager API (a JSON POST that
// opens a session) and the notification service (the SOAP 1.1 endpoint a WCF BasicHttpBinding
// client of INotificationSenderService calls), which writes each message to a folder.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Servers
{
    public static class HttpStandIns
    {
        public static ConcurrentDictionary<string, string> Sessions { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Keeps the posted session and answers 201 with its new id.
        /// </summary>
        public static WebApplication StartSessionManager(string url)
        {
            return Start(url, app => app.MapPost("/api/Session", async (HttpContext context) =>
            {
                var sessionId = Guid.NewGuid().ToString();
                Sessions[sessionId] = await new StreamReader(context.Request.Body).ReadToEndAsync();
                return Results.Json(new { Response = new { SessionId = sessionId } }, statusCode: StatusCodes.Status201Created);
            }));
        }

        /// <summary>
        /// Answers SendNotification with true, writing the message (to, subject, bcc, body) as one
        /// file into the folder and a line to the console.
        /// </summary>
        public static WebApplication StartNotificationService(string url, string folder)
        {
            Directory.CreateDirectory(folder);
            return Start(url, app => app.MapPost("/NotificationSenderService.svc", async (HttpContext context) =>
            {
                XNamespace tempuri = "http://tempuri.org/";
                var envelope = XDocument.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
                var call = envelope.Descendants(tempuri + "SendNotification").Single();
                string Value(string name) => (string)call.Element(tempuri + name);
                var file = Path.Combine(folder, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.txt");
                File.WriteAllText(file, $"To: {Value("toAddresses")}\nSubject: {Value("subject")}\nBcc: {Value("bccTo")}\n\n{Value("body")}");
                Console.WriteLine($"Notification to {Value("toAddresses")}: {Value("subject")} ({file})");
                return Results.Text("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                    "<SendNotificationResponse xmlns=\"http://tempuri.org/\"><SendNotificationResult>true</SendNotificationResult>" +
                    "</SendNotificationResponse></s:Body></s:Envelope>", "text/xml; charset=utf-8");
            }));
        }

        private static WebApplication Start(string url, Action<WebApplication> map)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            map(app);
            app.Start();
            return app;
        }
    }
}
