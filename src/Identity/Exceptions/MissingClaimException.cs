/*
 * Exception that keeps the type of the missing claim alongside its message.
 */
namespace Briraria.Platform.Identity.Exceptions;

public class MissingClaimException : Exception
{
    public string ClaimType { get; }

    public MissingClaimException(string message, string claimType) : base(message)
    {
        ClaimType = claimType;
    }
}
