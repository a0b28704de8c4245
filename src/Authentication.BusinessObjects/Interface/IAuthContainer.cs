/*
 * Contract for the token settings that JWTContainer implements. It covers the key, algorithm,
 * lifetime in minutes, claims, issuer and audience.
 */
namespace Authentication.BusinessObjects.Interface
{
    using System.Security.Claims;

    public interface IAuthContainer
    {
        string SecretKey { get; set; }
        string SecurityAlgorithm { get; set; }
        int ExpireMinutes { get; set; }
        Claim[] Claims { get; set; }
        string ValidIssuer { get; set; }
        string ValidAudience { get; set; }
    }
}
