/*
 * Gives Swashbuckle a sample UserPostV2 body whose two references are new Guid strings on every
 * call.
 */
using Swashbuckle.AspNetCore.Examples;
using System.Diagnostics.CodeAnalysis;

namespace AuthenticationManager.Api.Model.Examples
{
    [ExcludeFromCodeCoverage]
    public class UserPostV2Example : IExamplesProvider
    {
        public object GetExamples()
        {
            // Password and ContactId are left out because UserPostV2 marks them JsonIgnore, so
            // they would not appear anyway.
            return new UserPostV2
            {
                Login = "Test123@test.com",
                CompanyReference = System.Guid.NewGuid().ToString(),
                ContactReference = System.Guid.NewGuid().ToString()
            };
        }
    }
}
