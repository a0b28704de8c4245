/*
 * Reply to a login: a numeric code, a message and a UserResponse that wraps the User. Unlike
 * ApiResponse, Code here has no JSON attributes.
 */
namespace Authentication.BusinessObjects.Implementation
{
    using Interface;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class LoginResponse : ILoginResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public UserResponse Response { get; set; }
    }
}
