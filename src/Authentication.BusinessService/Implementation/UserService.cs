/*
 * Coordinates user account operations between the repository, token service, session manager and
 * email sender. Each public method turns a repository result code into an ApiResponse through
 * BuildResponse, which attaches the message configured for that code. Sign-in and company switch
 * share one path: an encrypted claim payload is wrapped in a JWT, a session is registered for it
 * through CreateSession, and the token and session id are returned. The forgotten-password flow
 * emails a reset link built from the key the repository returns. The public string properties must
 * be set before use.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using System.Web;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Common;
using Authentication.BusinessService.Interface;
using Authentication.DataRepository.Interface;
using Encryption.Standard.BusinessServices;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Claims;
using Valribex.Utilities.DataAccess.Core;

namespace Authentication.BusinessService.Implementation
{
    public class UserService : IUserService
    {
        private readonly IAuthService _authService;
        private readonly IUserRepository _userRepository;
        private readonly INotificationService _notificationService;
        private readonly IOptions<ResponseCodes> _responseCodes;
        private readonly IRestService _restService;

        public string EncryptionSecretKey { get; set; }
        public string ForgetPasswordEmailTemplatePath { get; set; }
        public string ForgetPasswordEmailSubject { get; set; }
        public string NewUserEmailTemplatePath { get; set; }
        public string NewUserEmailSubject { get; set; }
        public string SessionManagerApi { get; set; }

        public UserService(IAuthService authService, IUserRepository userRepository,
            IOptions<ResponseCodes> responseCodes, INotificationService notificationService,
            IRestService restService)
        {
            _authService = authService;
            _userRepository = userRepository;
            _responseCodes = responseCodes;
            _notificationService = notificationService;
            _restService = restService;
        }

        public async Task<ApiResponse> Authenticate(User user)
        {
            var result = await _userRepository.Login(user);
            // A non-null ContactID marks a successful login; otherwise only the code and its
            // message are returned.
            if (result["ContactID"] != null)
            {
                // The payload names addr, id, cr and rr match those in CompanySwitch, so both
                // sign-in paths yield tokens with the same decrypted shape.
                var claimObject = new
                {
                    addr = user.IPAddress,
                    id = result["ContactID"].ToString(),
                    cr = result["CompanyReference"].ToString(),
                    rr = result["ContactReference"].ToString()
                };

                // The payload is AES-encrypted with EncryptionSecretKey and carried as the token's
                // only claim, a UserData claim, so its contents are not readable in the JWT
                // itself.
                var encryptedToken = AESEncryption.EncryptString(JsonConvert.SerializeObject(claimObject), EncryptionSecretKey);

                var jwt = _authService.GenerateToken(new[]{
                    new Claim(ClaimTypes.UserData, encryptedToken)
                });

                // Session creation happens after the token exists because the session is
                // registered against that token. On failure it yields an empty string rather than
                // an error.
                var sessionId = CreateSession(jwt, result.Value<string>("CompanyReference"),
                    result.Value<string>("ContactReference"));

                var response = new
                {
                    Token = jwt,
                    SessionId = sessionId,
                    CompanyReference = result.Value<string>("CompanyReference"),
                    ContactReference = result.Value<string>("ContactReference"),
                    ContactId = DataExtension.ToType<int>(result.Value<string>("ContactID"), "dd/MM/yyyy")
                };

                return BuildResponse(result.GetValue("Code").ToObject<int>(), response);
            }

            return BuildResponse(result.GetValue("Code").ToObject<int>());
        }

        public async Task<ApiResponse> CompanySwitch(CompanySwitcher companySwitcher)
        {
            var resultCode = await _userRepository.CompanySwitch(companySwitcher);
            // The token is only issued when the repository returns 6144; any other code is
            // reported without a token.
            if (resultCode == 6144)
            {
                // The payload has the same shape as in Authenticate, but id is fixed at 0 because
                // no contact id is available here.
                var claimObject = new
                {
                    addr = companySwitcher.IpAddress,
                    id = 0,
                    cr = companySwitcher.CompanyToSwitch.CompanyReference,
                    rr = companySwitcher.CompanyToSwitch.ContactReference
                };

                var encryptedToken = AESEncryption.EncryptString(JsonConvert.SerializeObject(claimObject), EncryptionSecretKey);

                var jwt = _authService.GenerateToken(new[]{
                    new Claim(ClaimTypes.UserData, encryptedToken)
                });

                var sessionId = CreateSession(jwt, companySwitcher.CompanyToSwitch.CompanyReference.ToString(),
                    companySwitcher.CompanyToSwitch.ContactReference.ToString());

                var response = new
                {
                    Token = jwt,
                    SessionId = sessionId,
                    CompanyReference = companySwitcher.CompanyToSwitch.CompanyReference,
                    ContactReference = companySwitcher.CompanyToSwitch.ContactReference,
                    ContactId = 0
                };
                return BuildResponse(resultCode, response);
            }
            else
            {
                return BuildResponse(resultCode);
            }
        }

        public async Task<ApiResponse> ChangePassword(User user)
        {
            var result = await _userRepository.ChangePassword(user);
            return BuildResponse(result);
        }

        public async Task<ApiResponse> ForgetPassword(User user, string baseUrl, string resetType)
        {
            var resetRequestResult = await _userRepository.ResetPasswordRequestAddEdit(user);
            if (resetRequestResult.Code == 6129)
            {
                // The reset key is read without regard to case, so "resetPasswordKey" also
                // matches.
                var obj = JObject.FromObject(resetRequestResult.Response);
                var resetKey = obj.GetValue("ResetPasswordKey", StringComparison.OrdinalIgnoreCase);
                // The email is sent on a thread-pool task, but it is awaited, so the response
                // waits for the send and any exception from it surfaces here.
                await Task.Factory.StartNew(() =>
                {
                    SendResetPasswordEmail(baseUrl, user.Login, resetKey.Value<string>(), resetType);
                });
            }

            return BuildResponse(resetRequestResult.Code);
        }

        public async Task<ApiResponse> ResetPassword(User user)
        {
            // Resetting goes through the same repository call as ChangePassword.
            var result = await _userRepository.ChangePassword(user);
            return BuildResponse(result);
        }

        public async Task<ApiResponse> AddUser(User user)
        {
            var resultCode = await _userRepository.AddUser(user);
            return BuildResponse(resultCode);
        }

        public async Task<ApiResponse> EditUser(User user)
        {
            var resultCode = await _userRepository.EditUser(user);
            return BuildResponse(resultCode);
        }

        public async Task<ApiResponse> UpdateUserStatus(User user, string activityBy, string activityFrom)
        {
            var resultCode = await _userRepository.UpdateUserStatus(user, activityBy, activityFrom);
            return BuildResponse(resultCode);
        }

        private ApiResponse BuildResponse(int code, object response = null)
        {
            // Codes are looked up by their decimal string; for example, 6129 looks up "6129". An
            // unmapped code leaves Message null.
            _responseCodes.Value.TryGetValue(code.ToString(), out var message);
            return new ApiResponse
            {
                Code = code,
                Message = message,
                Response = response != null ? JObject.FromObject(response) : null
            };
        }

        private void SendResetPasswordEmail(string baseUrl, string recipient, string resetKey, string emailType)
        {
            var subject = ForgetPasswordEmailSubject;
            var templatePath = ForgetPasswordEmailTemplatePath;
            // baseUrl must be an absolute URI, since it is parsed here to supply the site name
            // from its host.
            var uri = new Uri(baseUrl);

            // The reset key is URL-encoded before it goes into the query string; for example,
            // "a+b" becomes "a%2bb".
            var replacements = new Dictionary<string, object>
            {
                {"{[resetLink]}", baseUrl + "/create-password?resetKey=" + HttpUtility.UrlEncode(resetKey)},
                {"{[siteName]}", uri.Host}
            };

            // The match is case-insensitive, so "newuser" also picks the new-user subject and
            // template. Any other value keeps the forgotten-password ones.
            if (emailType.Equals("NewUser", StringComparison.OrdinalIgnoreCase))
            {
                subject = NewUserEmailSubject;
                templatePath = NewUserEmailTemplatePath;
            }

            _notificationService.SendNotification(subject, recipient, replacements, templatePath);
        }

        private string CreateSession(string token, string companyReference, string contactReference)
        {
            var sessionRequest = new
            {
                Token = token,
                CompanyReference = companyReference,
                ContactReference = contactReference,
            };
            // The request and response are logged through the repository whatever the outcome,
            // before the status is checked.
            var restResponse = _restService.Post(SessionManagerApi, sessionRequest);
            _userRepository.LogData(SessionManagerApi, JsonConvert.SerializeObject(sessionRequest), restResponse);
            // Only 201 Created is treated as success. Any other status gives an empty string, and
            // a body with no Response object gives null.
            if (restResponse.StatusCode == System.Net.HttpStatusCode.Created)
            {
                var sessionManagerResponse =
                    JsonConvert.DeserializeObject<SessionManagerResponse>(restResponse.Content);
                return sessionManagerResponse.Response?.SessionId;
            }

            return string.Empty;
        }
    }
}
