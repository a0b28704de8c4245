using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Interface;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The API's jobs through HTTP, as Program and Startup build it, against the stand-ins.
    /// </summary>
    [Collection("Servers")]
    public class ApiTests
    {
        private readonly ServersFixture _servers;
        private readonly HttpClient _client;

        public ApiTests(ServersFixture servers)
        {
            _servers = servers;
            _client = servers.CreateClient();
        }

        /// <summary>
        /// Every answer is parsed as JSON, so an endpoint that answers with an empty or non-JSON
        /// body makes this throw rather than return. Passing headers false leaves out activityBy
        /// and activityFrom, which the validation test relies on.
        /// </summary>
        private async Task<(HttpStatusCode Status, JObject Body)> Send(HttpMethod method, string url, object body = null, bool headers = true)
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
                request.Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            if (headers)
            {
                request.Headers.Add("activityBy", "tester");
                request.Headers.Add("activityFrom", "127.0.0.1");
            }
            var response = await _client.SendAsync(request);
            return (response.StatusCode, JObject.Parse(await response.Content.ReadAsStringAsync()));
        }

        /// <summary>
        /// A user added through the API, whose password is set through the reset link of its
        /// NewUser mail.
        /// </summary>
        private async Task<(string Login, Guid Company, Guid Contact)> ActiveUser(string password)
        {
            var login = $"{Guid.NewGuid():N}@example.com";
            var company = Guid.NewGuid();
            var contact = Guid.NewGuid();
            // The answer is ignored here; WaitForMail below is what proves the add worked, and it
            // throws TimeoutException after about ten seconds if no welcome mail arrives.
            await Send(HttpMethod.Post, "v1/api/User", new { login, companyReference = company, contactReference = contact });
            var key = ResetKey(_servers.WaitForMail(login, NewUserSubject));
            await Send(HttpMethod.Post, "v1/api/User/Password/Reset", new { resetKey = key, password });
            return (login, company, contact);
        }

        private const string NewUserSubject = "Welcome, set your password";

        private static string ResetKey(string mail) => mail.Split("resetKey=")[1].Split('"')[0];

        private static void AssertCode(int code, (HttpStatusCode Status, JObject Body) answer, HttpStatusCode status)
        {
            // The body carries the code as a prefixed string, so 6121 is expected as "V5-6121".
            Assert.Equal($"V5-{code}", (string)answer.Body["code"]);
            Assert.Equal(status, answer.Status);
        }

        [Fact]
        public async Task MissingHeadersAndEmptyFields_Answer400WithEachError()
        {
            var answer = await Send(HttpMethod.Post, "v1/api/User/Password/Reset", new { }, headers: false);

            AssertCode(6115, answer, HttpStatusCode.BadRequest);
            // "response" holds an object whose first property's value is the array of messages;
            // First.First reaches that array. The count of four covers both missing headers and
            // the empty body fields, of which two messages are checked by text.
            var errors = answer.Body["response"].First.First.Values<string>().ToList();
            Assert.Equal(4, errors.Count);
            Assert.Contains("The activityBy field is required.", errors);
            Assert.Contains("The ResetKey field is required.", errors);
        }

        [Fact]
        public async Task Swagger_ListsTheRoutableActionsWithRequestExamples()
        {
            var document = JObject.Parse(await _client.GetStringAsync("swagger/v1/swagger.json"));
            var paths = ((JObject)document["paths"]).Properties().Select(p => p.Name).ToList();

            Assert.Contains("/v1/api/Authenticate", paths);
            Assert.Contains("/v1/api/User/{userReference}/Status", paths);
            Assert.DoesNotContain("/v1/api/Authenticate/Password", paths);
            // The example sits where ExamplesOperationFilter puts the provider's camel-cased JSON,
            // which is why the key is "login".
            Assert.Equal("Test123@test.com", (string)document.SelectToken("paths['/v1/api/Authenticate'].post.requestBody.content['application/json'].example.login"));
            Assert.Equal(HttpStatusCode.OK, (await _client.GetAsync("swagger/index.html")).StatusCode);
        }

        [Fact]
        public async Task AddUser_SendsNewUserMail_ThenLinksOrRefuses()
        {
            var login = $"{Guid.NewGuid():N}@example.com";
            var company = Guid.NewGuid();

            // The same login and company a second time gives 6128 Conflict, while the same login
            // with a new company gives 6138 Created, i.e. the login is linked to a second company.
            AssertCode(6121, await Send(HttpMethod.Post, "v1/api/User", new { login, companyReference = company, contactReference = Guid.NewGuid() }), HttpStatusCode.Created);
            Assert.Contains("resetKey=", _servers.WaitForMail(login, NewUserSubject));
            AssertCode(6128, await Send(HttpMethod.Post, "v1/api/User", new { login, companyReference = company, contactReference = Guid.NewGuid() }), HttpStatusCode.Conflict);
            AssertCode(6138, await Send(HttpMethod.Post, "v1/api/User", new { login, companyReference = Guid.NewGuid(), contactReference = Guid.NewGuid() }), HttpStatusCode.Created);
        }

        [Fact]
        public async Task ForgetAndReset_MailTheKeyThatSetsThePassword()
        {
            var user = await ActiveUser("first");

            AssertCode(6129, await Send(HttpMethod.Post, "v1/api/User/Password/Forget", new { email = user.Login, baseUrl = "http://localhost" }), HttpStatusCode.OK);
            var key = ResetKey(_servers.WaitForMail(user.Login, "Reset your password"));
            // A reset key works once: the first use gives 6112, the second gives 6113 with status
            // 500. The login with "second" then proves the first use set the password.
            AssertCode(6112, await Send(HttpMethod.Post, "v1/api/User/Password/Reset", new { resetKey = key, password = "second" }), HttpStatusCode.OK);
            AssertCode(6113, await Send(HttpMethod.Post, "v1/api/User/Password/Reset", new { resetKey = key, password = "third" }), HttpStatusCode.InternalServerError);
            AssertCode(6101, await Send(HttpMethod.Post, "v1/api/Authenticate", new { login = user.Login, password = "second" }), HttpStatusCode.OK);
            AssertCode(6139, await Send(HttpMethod.Post, "v1/api/User/Password/Forget", new { email = "nobody@example.com", baseUrl = "http://localhost" }), HttpStatusCode.Forbidden);
        }

        [Fact]
        public async Task Login_GivesATokenOfTheUserAndASession_OrRefuses()
        {
            var user = await ActiveUser("secret");

            var answer = await Send(HttpMethod.Post, "v1/api/Authenticate", new { login = user.Login, password = "secret" });

            AssertCode(6101, answer, HttpStatusCode.OK);
            var response = answer.Body["response"];
            Assert.Equal(user.Company.ToString(), (string)response["CompanyReference"]);
            Assert.True(Servers.HttpStandIns.Sessions.ContainsKey((string)response["SessionId"]));
            var authService = _servers.Services.GetRequiredService<IAuthService>();
            var userData = authService.GetTokenClaims((string)response["Token"]).Single(c => c.Type == ClaimTypes.UserData).Value;
            // The UserData claim of the token is not plain JSON but encrypted text; once decrypted
            // it is a JSON object whose "rr" holds the contact and "cr" the company reference.
            var claims = JObject.Parse(Decrypt(userData, "local-encryption-key"));
            Assert.Equal(user.Contact.ToString(), (string)claims["rr"]);
            Assert.Equal(user.Company.ToString(), (string)claims["cr"]);
            Assert.Contains(_servers.Sql.Database.ApiLog, row => (string)row["@Url"] == _servers.SessionManagerUrl && (int)row["@Code"] == 201);

            AssertCode(6102, await Send(HttpMethod.Post, "v1/api/Authenticate", new { login = user.Login, password = "wrong" }), HttpStatusCode.Forbidden);
        }

        /// <summary>
        /// Expects base64 of a 16-byte IV followed by the AES-CBC ciphertext, with the AES key
        /// being the SHA-256 of the key text's UTF-8 bytes (32 bytes, so AES-256); DecryptCbc
        /// strips PKCS7 padding by default.
        /// </summary>
        private static string Decrypt(string cipherText, string key)
        {
            var data = Convert.FromBase64String(cipherText);
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }

        [Fact]
        public async Task CompanySwitch_OnlyToACompanyOfTheSameLogin()
        {
            var user = await ActiveUser("secret");
            var other = await ActiveUser("secret");
            var company = Guid.NewGuid();
            var contact = Guid.NewGuid();
            // Links the same login to a second company, so the switch below is to a company of
            // this login.
            await Send(HttpMethod.Post, "v1/api/User", new { login = user.Login, companyReference = company, contactReference = contact });
            object Pair(Guid c, Guid r) => new { companyReference = c, contactReference = r };

            var answer = await Send(HttpMethod.Post, "v1/api/Authenticate/CompanySwitch", new { currentCompany = Pair(user.Company, user.Contact), companyToSwitch = Pair(company, contact) });
            AssertCode(6144, answer, HttpStatusCode.OK);
            Assert.False(string.IsNullOrEmpty((string)answer.Body["response"]["SessionId"]));
            // The other user's company belongs to a different login, so the switch is refused with
            // 6145 Forbidden.
            AssertCode(6145, await Send(HttpMethod.Post, "v1/api/Authenticate/CompanySwitch", new { currentCompany = Pair(user.Company, user.Contact), companyToSwitch = Pair(other.Company, other.Contact) }), HttpStatusCode.Forbidden);
        }

        [Fact]
        public async Task StatusUpdate_DisablesTheLogin()
        {
            var user = await ActiveUser("secret");

            // "Unknown" fails validation of the status value (6115, 400) before any lookup; an
            // unknown contact gives 6139 with 404, and only then is the real user disabled.
            AssertCode(6115, await Send(HttpMethod.Patch, $"v1/api/User/{user.Contact}/Status?status=Unknown"), HttpStatusCode.BadRequest);
            AssertCode(6139, await Send(HttpMethod.Patch, $"v1/api/User/{Guid.NewGuid()}/Status?status=Disabled"), HttpStatusCode.NotFound);
            AssertCode(6134, await Send(HttpMethod.Patch, $"v1/api/User/{user.Contact}/Status?status=Disabled"), HttpStatusCode.OK);
            AssertCode(6104, await Send(HttpMethod.Post, "v1/api/Authenticate", new { login = user.Login, password = "secret" }), HttpStatusCode.Forbidden);
        }

        [Fact]
        public async Task ChangePasswordAndEditUser_ThroughTheUserService()
        {
            var user = await ActiveUser("secret");
            // The user service is taken from the API's own container, so these calls skip HTTP and
            // the header validation.
            var userService = _servers.Services.GetRequiredService<IUserService>();

            Assert.Equal(6114, (await userService.ChangePassword(new User { Login = user.Login, Password = "wrong", NewPassword = "new" })).Code);
            Assert.Equal(6112, (await userService.ChangePassword(new User { Login = user.Login, Password = "secret", NewPassword = "new" })).Code);
            AssertCode(6101, await Send(HttpMethod.Post, "v1/api/Authenticate", new { login = user.Login, password = "new" }), HttpStatusCode.OK);

            var edit = new User { Login = user.Login, ContactId = 7, CompanyReference = user.Company.ToString(), ContactReference = user.Contact.ToString() };
            Assert.Equal(6127, (await userService.EditUser(edit)).Code);
            // The identical edit is sent a second time and must still succeed, this time checking
            // the message instead of the code.
            Assert.Equal("User updated.", (await userService.EditUser(edit)).Message);
            edit.ContactReference = Guid.NewGuid().ToString();
            // A contact reference that no user has gives 6139, the same not-found code the status
            // route uses.
            Assert.Equal(6139, (await userService.EditUser(edit)).Code);
        }
    }
}
