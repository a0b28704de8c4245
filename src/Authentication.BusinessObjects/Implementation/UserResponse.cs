/*
 * Wraps a single User so that it can serve as the payload of LoginResponse.Response.
 */
namespace Authentication.BusinessObjects.Implementation
{
    using Interface;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class UserResponse : IUserResponse
    {
        public User User { get; set; }
    }
}
