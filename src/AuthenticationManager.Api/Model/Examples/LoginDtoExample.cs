/*
 * Gives Swashbuckle a fixed LoginRequest to show as the sample request body in the API
 * documentation.
 */
using Swashbuckle.AspNetCore.Examples;
using System.Diagnostics.CodeAnalysis;

namespace AuthenticationManager.Api.Model.Examples
{
  [ExcludeFromCodeCoverage]
  public class LoginDtoExample : IExamplesProvider
  {
    public object GetExamples()
    {
      return new LoginRequest
      {
        Login = "Test123@test.com",
        Password = "Password1!"
      };
    }
  }
}
