using System.Net;
using Authentication.BusinessObjects.Implementation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using AuthenticationManager.Api.Filters;

namespace AuthenticationManager.Api.Controllers
{
    /// <summary>
    /// Every derived controller inherits this versioned route, e.g. "v1.0/api/Authenticate/", and
    /// the parameter validation filter.
    /// </summary>
    [ApiController]
    [Route("v{version:apiVersion}/api/[controller]/")]
    [Produces("application/json")]
    [TypeFilter(typeof(ValidateParametersAttribute))]
    public class BaseController : ControllerBase
    {
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseController"/> class.
        /// </summary>
        public BaseController(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Creates the response based on response/error codes.
        /// </summary>
        /// <param name="code">The return code.</param>
        /// <param name="actualResponse">The actual response.</param>
        protected ApiResponse CreateApiResponse(int code, JObject actualResponse = null)
        {
            // Message is null when configuration has no entry for the code; the response still
            // carries the code.
            var responseMessage = _configuration.GetSection($"ResponseCodes:{code}");
            return new ApiResponse
            {
                Code = code,
                Message = responseMessage.Value,
                Response = actualResponse
            };
        }

        /// <summary>
        /// Creates the bad request.
        /// </summary>
        /// <returns>The bad request result</returns>
        protected ObjectResult CreateBadRequest()
        {
            // Message text for a code lives under "ResponseCodes:<code>" in configuration, so
            // changing a code here needs a matching entry there.
            var errorCode = 6115;
            var errorResponse = new ApiResponse
            {
                Code = errorCode,
                Message = _configuration.GetSection($"ResponseCodes:{errorCode}").Value
            };
            return this.StatusCode(StatusCodes.Status400BadRequest, errorResponse);
        }

        /// <summary>
        /// Creates the unauthorized response
        /// </summary>
        /// <returns>The unauthorized result</returns>
        protected ObjectResult CreateUnAuthorizedResponse()
        {
            // Same lookup as the bad request, with a 401 status instead of 400.
            var errorCode = 6137;
            var errorResponse = new ApiResponse
            {
                Code = errorCode,
                Message = _configuration.GetSection($"ResponseCodes:{errorCode}").Value
            };
            return this.StatusCode(StatusCodes.Status401Unauthorized, errorResponse);
        }
    }
}
