/*
 * Exposes the login, company-switch and password-change endpoints. Each action maps its request
 * model to a business object with AutoMapper, passes it to the user service, and picks the HTTP
 * status from the numeric Code on the service result. Routing, JSON output and parameter
 * validation come from BaseController, which also receives the configuration. Login and company
 * switch test the code in opposite ways: login fails only on listed codes, while company switch
 * succeeds only on one code. The password change compares the result code against a list read from
 * configuration.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;
using AutoMapper;
using AuthenticationManager.Api.Model;
using AuthenticationManager.Api.Model.Examples;
using Authentication.BusinessService.Interface;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Swashbuckle.AspNetCore.Examples;

namespace AuthenticationManager.Api.Controllers
{
    [ApiVersion("1.0")]
    public class AuthenticateController : BaseController
    {
        private readonly IUserService _userService;
        private readonly IMapper _mapper;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// The configuration is also passed to the base class, whose response helpers look up
        /// messages under ResponseCodes.
        /// </summary>
        public AuthenticateController(IUserService userService, IMapper mapper, IConfiguration configuration) : base(configuration)
        {
            _userService = userService;
            _mapper = mapper;
            _configuration = configuration;
        }

        /// <summary>
        /// User login authentication
        /// </summary>
        /// <param name="loginRequest">Authentication of user details</param>
        /// <returns>User details</returns>
        [AllowAnonymous]
        [HttpPost]
        [SwaggerRequestExample(typeof(LoginRequest), typeof(LoginDtoExample))]
        public async Task<IActionResult> Authenticate([FromBody, Required] LoginRequest loginRequest)
        {
            var user = _mapper.Map<LoginRequest, User>(loginRequest);
            // RemoteIpAddress can be null, for example under an in-memory test host, and the
            // null-conditional then stores a null IPAddress instead of throwing.
            user.IPAddress = HttpContext.Connection.RemoteIpAddress?.ToString();

            // The returned object carries a Code and is sent back as the response body whatever
            // status is chosen.
            var loginAuthentication = await _userService.Authenticate(user);

            // Only codes 6102 and 6104 produce 403. Any other code, including other failure codes,
            // is returned with 200.
            if (loginAuthentication.Code == 6102 || loginAuthentication.Code == 6104)
            {
                return this.StatusCode(StatusCodes.Status403Forbidden, loginAuthentication);
            }

            return Ok(loginAuthentication);
        }

        /// <summary>
        /// User login authentication for network switching
        /// </summary>
        /// <param name="networkSwitchLoginRequest">login request details</param>
        /// <returns>updated - user details</returns>
        [HttpPost("CompanySwitch")]
        [SwaggerRequestExample(typeof(CompanySwitcherRequest), typeof(CompanySwitcherRequestExample))]
        public async Task<IActionResult> NetworkSwitchAuthenticate([FromBody, Required] CompanySwitcherRequest networkSwitchLoginRequest)
        {
            var companySwitcher = _mapper.Map<CompanySwitcherRequest, CompanySwitcher>(networkSwitchLoginRequest);

            var loginAuthentication = await _userService.CompanySwitch(companySwitcher);

            // The check is inverted here: only 6144 gives 200, and every other code, known or not,
            // gives 403 with the same body.
            if (loginAuthentication.Code == 6144)
            {
                return Ok(loginAuthentication);
            }

            return this.StatusCode(StatusCodes.Status403Forbidden, loginAuthentication);
        }

        /// <summary>
        /// To change password for user
        /// </summary>
        /// <param name="activityBy">The activity by</param>
        /// <param name="activityFrom">The activity from</param>
        /// <param name="userPasswordChangeRequest">The user password change request.</param>
        /// <returns>Flag indicating whether password got changed</returns>
        [AllowAnonymous]
        [NonAction]
        [Route("Password")]
        [HttpPut]
        public async Task<IActionResult> ChangePassword([FromHeader, Required]string activityBy, [FromHeader, Required]string activityFrom, [FromBody, Required] UserPasswordChangeRequest userPasswordChangeRequest)
        {
            var user = _mapper.Map<UserPasswordChangeRequest, User>(userPasswordChangeRequest);
            // The audit values come from the request headers rather than the body, so they are set
            // after mapping and are not overwritten by it.
            user.ActivityBy = activityBy;
            user.ActivityFrom = activityFrom;

            var passwordChanged = await _userService.ChangePassword(user);

            // The list is read on every call, so editing the ErrorCodes section changes which
            // results count as failures.
            var errorCodes = _configuration.GetSection("ErrorCodes").Get<List<int>>();

            // For example, if ErrorCodes holds 6115 and the service returns 6115, the response is
            // 400. Any code not in the list returns 200.
            if (errorCodes.Contains(passwordChanged.Code))
            {
                return BadRequest(passwordChanged);
            }

            return Ok(passwordChanged);
        }
    }
}
