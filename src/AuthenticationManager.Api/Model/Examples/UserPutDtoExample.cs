/*
 * Gives Swashbuckle a sample UserPutDto for the API documentation; its references are new Guid
 * strings on every call.
 */
using Swashbuckle.AspNetCore.Examples;
using System.Diagnostics.CodeAnalysis;

namespace AuthenticationManager.Api.Model.Examples
{
  [ExcludeFromCodeCoverage]
  public class UserPutDtoExample : IExamplesProvider
  {
    public object GetExamples()
    {
      return new UserPutDto
      {
        Login = "Test123@test.com",
        ContactId = 1,
        CompanyReference = System.Guid.NewGuid().ToString(),
        ContactReference = System.Guid.NewGuid().ToString()
      };
    }
  }
}
