/*
 * Reads single claim values from an authentication ticket's principal and returns null when the
 * claim is absent; SingleOrDefault throws InvalidOperationException if the claim type occurs more
 * than once.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;

namespace Briraria.Platform.Identity.Extensions;

public static class AuthenticationTicketExtensions
{
    public static string? GetSubjectId(this AuthenticationTicket ticket)
    {
        return ticket.Principal.Claims
            .SingleOrDefault(c => c.Type == ClaimTypes.NameIdentifier)?.Value;
    }
    
      public static string? GetClaimValue(this AuthenticationTicket ticket, string name)
    {
        return ticket.Principal.Claims
            .SingleOrDefault(c => c.Type == name)?.Value;
    }
}
