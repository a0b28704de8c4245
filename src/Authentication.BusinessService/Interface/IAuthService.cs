/*
 * Contract for issuing signed tokens from claims, checking tokens, and reading claims back from a
 * validated token.
 */
using System.Collections.Generic;
using System.Security.Claims;

namespace Authentication.BusinessService.Interface
{
    public interface IAuthService
    {
        bool IsTokenValid(string token);

        string GenerateToken(Claim[] claims);
        IEnumerable<Claim> GetTokenClaims(string token);

    }
}
