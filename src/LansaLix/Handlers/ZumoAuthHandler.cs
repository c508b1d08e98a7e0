using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.IdentityModel.Tokens;

namespace LansaLix.Handlers
{
    // Checks the token that CustomAuthController.createToken issues, which the app sends back in X-ZUMO-AUTH
    // as App Service authentication expects, and makes its claims, in the token's order, the request's principal.
    // No token or a bad one leaves the request anonymous.
    public class ZumoAuthHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Headers.TryGetValues("X-ZUMO-AUTH", out var tokens))
            {
                var parameters = new TokenValidationParameters
                {
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.Default.GetBytes(ConfigurationManager.AppSettings["SigningKey"])),
                    ValidAudience = ConfigurationManager.AppSettings["ValidAudience"],
                    ValidIssuer = ConfigurationManager.AppSettings["ValidIssuer"]
                };
                try
                {
                    request.GetRequestContext().Principal = new JwtSecurityTokenHandler().ValidateToken(tokens.First(), parameters, out _);
                }
                catch (Exception e) when (e is SecurityTokenException || e is ArgumentException)
                {
                }
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
