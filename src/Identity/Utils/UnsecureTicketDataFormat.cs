/*
 * Serves as a ticket format whose protected text is just a session id rather than a serialized
 * ticket. Unprotect wraps the text in a single session-id claim under the configured scheme.
 * Protect reads that claim back, and the purpose argument is ignored in both directions.
 */
using System.Security.Claims;
using Briraria.Platform.Identity.Extensions;
using Microsoft.AspNetCore.Authentication;

namespace Briraria.Platform.Identity.Utils
{
    public class UnsecureTicketDataFormat : ISecureDataFormat<AuthenticationTicket>
    {
        private const string SessionIdClaim = "Microsoft.AspNetCore.Authentication.Cookies-SessionId";

        private readonly string _authScheme;

        public UnsecureTicketDataFormat(string authScheme)
        {
            _authScheme = authScheme;
        }

        public AuthenticationTicket Unprotect(string protectedText)
        {
            var claimsPrincipal = new ClaimsPrincipal(
                new ClaimsIdentity(
                    new[]
                        {
                            new Claim(SessionIdClaim, protectedText, ClaimValueTypes.String, ClaimsIdentity.DefaultIssuer)
                        },
                    ClaimsIdentity.DefaultIssuer));
            
            // The ticket holds only this one claim. Its identity gets a non-empty authentication
            // type, which makes it report IsAuthenticated as true.
            return new AuthenticationTicket(claimsPrincipal, null, _authScheme);
        }

        public AuthenticationTicket Unprotect(string protectedText, string purpose)
        {
            return Unprotect(protectedText);
        }

        public string Protect(AuthenticationTicket data)
        {
            return data.GetClaimValue(SessionIdClaim);
        }

        public string Protect(AuthenticationTicket data, string purpose)
        {
            return Protect(data);
        }
    }
}
