/*
 * Issues and validates JSON Web Tokens using settings from an injected container: secret key,
 * algorithm, issuer, audience and lifetime in minutes. Token creation and validation both derive
 * the signing key from the same secret, so a token made by GenerateToken validates here only while
 * the container's secret, issuer and audience stay unchanged. IsTokenValid turns any validation
 * failure into false, while GetTokenClaims lets the failure reach the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Authentication.BusinessObjects.Interface;
using Authentication.BusinessService.Interface;
using Microsoft.IdentityModel.Tokens;

namespace Authentication.BusinessService.Implementation
{
    [ExcludeFromCodeCoverage]

    public class JWTService : IAuthService
    {
        private readonly IAuthContainer _authContainer;

        public JWTService(IAuthContainer authContainer)
        {
            _authContainer = authContainer;
        }

        /// <inheritdoc />
        public bool IsTokenValid(string token)
        {
            // Null or empty input is rejected with an exception instead of returning false, so
            // callers must guard it.
            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("Given token is null or empty.");
            var tokenValidationParameters = GetTokenValidationParameters();
            var tokenHandler = new JwtSecurityTokenHandler();

            // Any rejection by the handler returns false, including a bad signature, a wrong
            // issuer or audience, or a malformed token. Lifetime and signature checks stay at the
            // library defaults.
            try
            {
                tokenHandler.ValidateToken(token, tokenValidationParameters, out _);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public string GenerateToken(Claim[] claims)
        {
            // At least one claim is required; an empty array throws rather than producing a token
            // with no subject claims.
            if (claims == null || claims.Length == 0)
            {
                throw new ArgumentException("Arguments to create token are not valid.");
            }

            var symmetricSecurityKey = GetSymmetricSecurityKey();

            // Expiry is measured from the current UTC time. For example, an ExpireMinutes of 30
            // gives a token that expires 30 minutes after this call.
            var securityTokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                Expires = DateTime.UtcNow.AddMinutes(_authContainer.ExpireMinutes),
                SigningCredentials = new SigningCredentials(symmetricSecurityKey,
                    _authContainer.SecurityAlgorithm),
                Issuer = _authContainer.ValidIssuer,
                Audience = _authContainer.ValidAudience
            };

            var tokenHandler = new JwtSecurityTokenHandler();
            var token = tokenHandler.CreateToken(securityTokenDescriptor);
            return tokenHandler.WriteToken(token);
        }

        public System.Collections.Generic.IEnumerable<Claim> GetTokenClaims(string token)
        {
            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("Given token is null or empty.");

            var tokenValidationParameters = GetTokenValidationParameters();
            var tokenHandler = new JwtSecurityTokenHandler();

            try
            {
                // Only the claims are returned. Validation failures propagate to the caller as
                // exceptions rather than being mapped to a result.
                return tokenHandler.ValidateToken(token, tokenValidationParameters, out _).Claims;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private SecurityKey GetSymmetricSecurityKey()
        {
            // The key is the ASCII byte form of the secret, so any non-ASCII character in it
            // encodes as '?'.
            return new SymmetricSecurityKey(Encoding.ASCII.GetBytes(_authContainer.SecretKey));
        }

        private TokenValidationParameters GetTokenValidationParameters()
        {
            // Issuer and audience must both match the container values exactly. The key is rebuilt
            // on every call from the current secret.
            return new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    ValidIssuer = _authContainer.ValidIssuer,
                    ValidAudience = _authContainer.ValidAudience,
                    IssuerSigningKey = GetSymmetricSecurityKey()
                };
        }
    }
}
