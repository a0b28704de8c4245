using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Authentication.BusinessObjects;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Interface;
using Authentication.DataRepository.Interface;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using RestSharp;
using Valribex.Utilities.DataAccess.Core;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The layers under the controllers, as Startup registers them, against the stand-ins.
    /// </summary>
    [Collection("Servers")]
    public class LayerTests
    {
        private readonly ServersFixture _servers;

        public LayerTests(ServersFixture servers)
        {
            _servers = servers;
        }

        /// <summary>
        /// GetRequiredService throws if Startup did not register T, so a missing registration fails
        /// the test here.
        /// </summary>
        private T Service<T>() => _servers.Services.GetRequiredService<T>();

        [Fact]
        public async Task UserRepository_RunsEachProcedure()
        {
            var repository = Service<IUserRepository>();
            var company = Guid.NewGuid().ToString();
            var contact = Guid.NewGuid().ToString();
            var user = new User { Login = $"{Guid.NewGuid():N}@example.com", Password = "first", ContactId = 12, CompanyReference = company, ContactReference = contact, ActivityBy = "tester", ActivityFrom = "127.0.0.1" };

            Assert.Equal(6121, await repository.AddUser(user));
            // The reset request answers with a code and a JObject whose ResetPasswordKey is at
            // most 20 characters, the size of the @ResetKey output parameter below.
            var reset = await repository.ResetPasswordRequestAddEdit(user);
            Assert.Equal(6129, reset.Code);
            var key = (string)((JObject)reset.Response)["ResetPasswordKey"];
            Assert.InRange(key.Length, 1, 20);
            // Only the reset key and the new password are given; the key alone identifies the
            // user.
            Assert.Equal(6112, await repository.ChangePassword(new User { ResetKey = key, NewPassword = "second" }));

            var login = await repository.Login(new User { Login = user.Login, Password = "second" });
            // Login returns the procedure's row as a JObject, so the code and ContactID come back
            // as strings, e.g. ContactId 12 as "12".
            Assert.Equal("6101", (string)login["Code"]);
            Assert.Equal("12", (string)login["ContactID"]);
            Assert.Equal("Active", (string)login["Status"]);
            Assert.Equal(contact, (string)login["ContactReference"]);
            // The original user object still carries the old password "first", which is now
            // refused with 6102.
            Assert.Equal("6102", (string)(await repository.Login(user))["Code"]);

            Assert.Equal(6134, await repository.UpdateUserStatus(new User { ContactReference = contact, Status = Status.Lockout }, "tester", "127.0.0.1"));
            // Lockout refuses the login with 6104, the same code a disabled login gets in
            // ApiTests.
            Assert.Equal("6104", (string)(await repository.Login(new User { Login = user.Login, Password = "second" }))["Code"]);

            var content = new string('x', 9000);
            repository.LogData("http://example/log", "{}", new RestResponse { Content = content, StatusCode = System.Net.HttpStatusCode.Accepted });
            // The 9000-character body is logged in full, with the status as its number (Accepted
            // is 202) and no error message for a success.
            Assert.Contains(_servers.Sql.Database.ApiLog, row => (string)row["@Response"] == content && (int)row["@Code"] == 202 && row["@ErrorMessage"] == null);
        }

        [Fact]
        public void DataManager_GivesOutputAndReturnValues()
        {
            _servers.Sql.Database.Users.Add(new Servers.Database.User { Login = "data@example.com" });
            using (var dataManager = new DataManager("usp_ResetPasswordRequestAdd", _servers.ConnectionString))
            {
                dataManager.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, "data@example.com");
                dataManager.Add("@ActivityFrom", SqlDbType.VarChar, 16, ParameterDirection.Input, DBNull.Value);
                dataManager.Add("@ActivityBy", SqlDbType.VarChar, 36, ParameterDirection.Input, "tester");
                dataManager.Add("@ResetKey", SqlDbType.NVarChar, 20, ParameterDirection.Output);
                dataManager.ExecuteNonQuery();

                Assert.Equal(6129, dataManager.ReturnValue);
                Assert.Equal("data@example.com", _servers.Sql.Database.ResetKeys[dataManager.data<string>("@ResetKey")]);
            }
            using (var dataManager = new DataManager("usp_Missing", _servers.ConnectionString))
                Assert.Contains("usp_Missing", Assert.ThrowsAny<Exception>(() => dataManager.ExecuteNonQuery()).Message);
        }

        [Fact]
        public void NotificationService_SendsTheTemplateWithItsPlaceholdersReplaced()
        {
            // Placeholders such as {[siteName]} are replaced in the subject as well as the
            // template, so the mail is looked for under "Hello site".
            Service<INotificationService>().SendNotification("Hello {[siteName]}", "note@example.com",
                new Dictionary<string, object> { { "{[resetLink]}", "http://site/create-password?resetKey=K1" }, { "{[siteName]}", "site" } },
                "Templates/NewUser.html", "copy@example.com");

            var mail = _servers.WaitForMail("note@example.com", "Hello site");
            Assert.Contains("Bcc: copy@example.com", mail);
            Assert.Contains("href=\"http://site/create-password?resetKey=K1\"", mail);
            Assert.DoesNotContain("{[", mail);
        }

        [Fact]
        public void JwtService_ReadsBackItsOwnTokensOnly()
        {
            var authService = Service<IAuthService>();
            var token = authService.GenerateToken(new[] { new Claim(ClaimTypes.UserData, "data") });

            Assert.True(authService.IsTokenValid(token));
            Assert.Equal("data", authService.GetTokenClaims(token).Single(c => c.Type == ClaimTypes.UserData).Value);
            var parts = token.Split('.');
            // Replaces the second-last character of the payload with 'x', keeping the base64url
            // length, so the token still splits into three parts but its signature no longer
            // matches.
            var tampered = parts[0] + "." + parts[1].Substring(0, parts[1].Length - 2) + "x" + parts[1][^1] + "." + parts[2];
            Assert.False(authService.IsTokenValid(tampered));
            Assert.ThrowsAny<Exception>(() => authService.GetTokenClaims(tampered));
            // An empty or null token and an empty claim array are all refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => authService.IsTokenValid(""));
            Assert.Throws<ArgumentException>(() => authService.GetTokenClaims(null));
            Assert.Throws<ArgumentException>(() => authService.GenerateToken(new Claim[0]));
        }

        [Fact]
        public async Task RestService_DeserializesOnlyA200_AndPostsJson()
        {
            var builder = WebApplication.CreateSlimBuilder();
            // Port 0 lets the OS pick a free port; app.Urls gives the real address once the app
            // has started.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            await using var app = builder.Build();
            app.MapGet("/item", () => Results.Json(new { Name = "one" }));
            app.MapGet("/missing", () => Results.NotFound(new { Name = "none" }));
            app.MapPost("/echo", async (HttpContext context) =>
            {
                context.Response.StatusCode = StatusCodes.Status201Created;
                await context.Request.Body.CopyToAsync(context.Response.Body);
            });
            await app.StartAsync();
            var url = app.Urls.First();
            var restService = Service<IRestService>();

            // Results.Json writes camel case, hence "name", while the echo below returns the
            // request body unchanged, showing Post sends the property name as "Name".
            Assert.Equal("one", (string)restService.Get<JObject>(url + "/item")["name"]);
            // A 404 with a JSON body still gives null, because only a 200 is deserialized.
            Assert.Null(restService.Get<JObject>(url + "/missing"));
            var response = restService.Post(url + "/echo", new { Name = "two" });
            Assert.Equal(System.Net.HttpStatusCode.Created, response.StatusCode);
            Assert.Equal("two", (string)JObject.Parse(response.Content)["Name"]);
        }
    }
}
