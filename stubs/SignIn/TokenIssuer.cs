// Stand-in for the sign-in of another application, which issues the program's tokens:
// an HS256 token with the claims Id and CompanyId and an expiry, signed with Jwt:Key.
using System.Text;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace SignInStandIn;

public static class TokenIssuer
{
    public static string Issue(string key, string userId, int companyId) =>
        new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Claims = new Dictionary<string, object> { ["Id"] = userId, ["CompanyId"] = companyId },
            Expires = DateTime.UtcNow.AddHours(8),
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256),
        });
}
