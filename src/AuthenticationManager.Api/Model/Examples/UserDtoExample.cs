/*
 * Gives Swashbuckle a sample UserPostDto for the API documentation.
 */
using Swashbuckle.AspNetCore.Examples;
using System.Diagnostics.CodeAnalysis;

namespace AuthenticationManager.Api.Model.Examples
{
  [ExcludeFromCodeCoverage]
  public class UserDtoExample : IExamplesProvider
  {
    public object GetExamples()
    {
      // Password and both references are new Guid strings on every call, so the shown sample
      // differs each time it is generated.
      return new UserPostDto
      {
        Login = "Test123@test.com",
        Password = System.Guid.NewGuid().ToString(),
        ContactId = 1,
        CompanyReference = System.Guid.NewGuid().ToString(),
        ContactReference = System.Guid.NewGuid().ToString()
      };
    }
  }
}
