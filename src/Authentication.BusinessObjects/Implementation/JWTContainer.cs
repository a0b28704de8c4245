/*
 * Carries the settings for issuing a signed token: secret key, algorithm name, lifetime, claims,
 * issuer and audience.
 */
namespace Authentication.BusinessObjects.Implementation
{
    using Interface;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Claims;

    [ExcludeFromCodeCoverage]
    public class JWTContainer : IAuthContainer
    {
        /// <summary>
        /// Token lifetime in minutes, held as a plain int with no range check.
        /// </summary>
        public int ExpireMinutes { get; set; }
        public string SecretKey { get; set; }
        public string SecurityAlgorithm { get; set; }
        public Claim[] Claims { get; set; }
        public string ValidIssuer { get; set; }
        public string ValidAudience { get; set; }
    }
}
