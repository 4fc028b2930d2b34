// Stand-in for Windows authentication (Negotiate/Kerberos), which needs a domain that these machines
// lack: it trusts the header "Authorization: Negotiate {user name}" and gives an identity of
// authentication type Negotiate with that name. For examples and tests only.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.StandIns;

public class NegotiateStandInHandler(
    IOptionsMonitor<AuthenticationSchemeOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder) : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string AuthenticationType = "Negotiate";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var header = Request.Headers.Authorization.FirstOrDefault(p => p?.StartsWith(AuthenticationType + " ") ?? false);
        if (header == null)
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }
        var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, header[(AuthenticationType.Length + 1)..])], AuthenticationType);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name)));
    }
}
