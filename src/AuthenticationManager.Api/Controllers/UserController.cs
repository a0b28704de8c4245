/*
 * Exposes user endpoints that build a User from request headers, route, query or body, pass it to
 * IUserService, and turn the numeric Code on the service's response into an HTTP status, returning
 * the response object as the body. Every action takes activityBy and activityFrom from required
 * headers. The post and forget-password actions also pass along the base URL read from
 * configuration when the controller is built. Any code an action does not check for becomes a 500.
 */
using AuthenticationManager.Api.Model;
using AuthenticationManager.Api.Model.Examples;
using Authentication.BusinessService.Interface;
using System;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Threading.Tasks;
using AutoMapper;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessObjects;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Swashbuckle.AspNetCore.Examples;
using Microsoft.Extensions.Configuration;

namespace AuthenticationManager.Api.Controllers
{
    [ApiVersion("1.0")]
    public class UserController : BaseController
    {
        private readonly IUserService _userService;
        private readonly IMapper _mapper;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Holds the "BaseAppUrl" setting for the ForgetPassword calls; the empty default is
        /// replaced in the constructor.
        /// </summary>
        private readonly string _baseUrl = string.Empty;

        public UserController(IUserService userService,
            IMapper mapper, IConfiguration configuration) : base(configuration)
        {
            _userService = userService;
            _mapper = mapper;
            _configuration = configuration;

            // GetValue returns null when the key is absent, so a missing setting passes null, not
            // an empty string, on to the service.
            _baseUrl = _configuration.GetValue<string>("BaseAppUrl");

        }

        [HttpPost]
        [SwaggerRequestExample(typeof(UserPostV2), typeof(UserPostV2Example))]
        public async Task<IActionResult> Post([FromHeader][Required] string activityBy,
            [FromHeader][Required] string activityFrom,
            [FromBody][Required] UserPostV2 userPost)
        {

            // The header values are set after mapping, so they overwrite anything the mapper put
            // into ActivityBy or ActivityFrom.
            var user = _mapper.Map<UserPostV2, User>(userPost);
            user.ActivityBy = activityBy;
            user.ActivityFrom = activityFrom;
            var response = await _userService.AddUser(user);

            // Only code 6121 leads to a ForgetPassword call, with "NewUser" as the last argument
            // and the same User and base URL. Its result is not checked, so the 201 below is
            // returned whatever it reports.
            if (response.Code == 6121)
            {
                await _userService.ForgetPassword(user, _baseUrl, "NewUser");
            }

            //return 201
            if (response.Code == 6121 || response.Code == 6138)
                return StatusCode((int)HttpStatusCode.Created, response);

            //conflict
            if (response.Code == 6128)
                return StatusCode((int)HttpStatusCode.Conflict, response);
            
            // Any code other than 6121, 6138 or 6128 falls through to 500, with the service
            // response still as the body.
            return StatusCode((int)HttpStatusCode.InternalServerError, response);
        }

        [AllowAnonymous]
        [HttpPut]
        [NonAction]
        [SwaggerRequestExample(typeof(UserPutDto), typeof(UserPutDtoExample))]
        public async Task<IActionResult> Put([FromHeader][Required] string activityBy,
            [FromHeader][Required] string activityFrom,
            [FromBody][Required] UserPutDto userPut)
        {
            // As in Post, the header values overwrite the mapped ones before EditUser is called.
            // Code 6127 gives 200, 6139 gives 404 and anything else gives 500.
            var user = _mapper.Map<UserPutDto, User>(userPut);
            user.ActivityBy = activityBy;
            user.ActivityFrom = activityFrom;
            var response = await _userService.EditUser(user);
            if (response.Code == 6127)
                return Ok(response);

            if (response.Code == 6139)
                return StatusCode((int)HttpStatusCode.NotFound, response);

            return StatusCode((int)HttpStatusCode.InternalServerError, response);
        }

        [AllowAnonymous]
        [HttpPost("Password/Forget")]
        public async Task<IActionResult> ForgetPassword([FromHeader][Required] string activityBy, 
            [FromHeader][Required] string activityFrom, 
            [FromBody][Required] ForgetPasswordRequest forgetPasswordRequest)
        {
            // Only the request's Email, stored as Login, and the two headers are filled in. The
            // service gets nothing else about the user.
            var user = new User() {
                ActivityBy = activityBy,
                ActivityFrom = activityFrom,
                Login = forgetPasswordRequest.Email,
            };

            var response = await _userService.ForgetPassword(user, _baseUrl, "Forget");
            if (response.Code == 6129)
                return Ok(response);

            // Here 6139 is answered with 403, while the edit and status actions answer the same
            // code with 404.
            if (response.Code == 6139)
                return StatusCode((int)HttpStatusCode.Forbidden, response);

            return StatusCode((int)HttpStatusCode.InternalServerError, response);
        }

        [AllowAnonymous]
        [HttpPost("Password/Reset")]
        public async Task<IActionResult> ResetPassword([FromHeader][Required] string activityBy, [FromHeader][Required] string activityFrom, [FromBody][Required] ResetPasswordRequest resetPasswordRequest)
        {
            // The reset key and the new password are the only request values passed on. Only code
            // 6112 counts as success.
            User user = new User() {
                ActivityBy = activityBy,
                ActivityFrom = activityFrom,
                ResetKey = resetPasswordRequest.ResetKey,
                NewPassword = resetPasswordRequest.Password
            };

            var response = await _userService.ResetPassword(user);
            if (response.Code == 6112)
                return Ok(response);

            return StatusCode((int)HttpStatusCode.InternalServerError, response);
        }

        [HttpPatch("{userReference}/Status", Name = "Update User Status")]
        public async Task<IActionResult> UpdateUserStatus([FromHeader][Required] string activityBy, [FromHeader][Required] string activityFrom, [FromRoute][Required] string userReference, [FromQuery][Required] string status)
        {
            // Parsing ignores case, and a numeric string such as "5" also parses even if no Status
            // member has that value. Text that parses neither way gets the base controller's
            // bad-request result before the service is called.
            if (!Enum.TryParse(status, ignoreCase: true, out Status userStatus))
            {
                return CreateBadRequest();
            }

            // The audit values are not set on this User. They go to UpdateUserStatus as separate
            // arguments instead.
            var user = new User() {
                Status = userStatus,
                ContactReference = userReference
            };

            var response = await _userService.UpdateUserStatus(user, activityBy, activityFrom);
            if (response.Code == 6134)
                return Ok(response);

            if (response.Code == 6139)
                return StatusCode((int)HttpStatusCode.NotFound, response);
            return StatusCode((int)HttpStatusCode.InternalServerError, response);
        }
    }
}
