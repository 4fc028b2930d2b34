/*
 * Login input with a user name, a password and optional extra string items.
 */
namespace Briraria.Platform.Identity.Model;

public  class LoginInputModel : ILoginModel
{
    public string? User { get; set; }

    public string? Password { get; set; }

    public Dictionary<string, string>? Items { get; set; } = null;
}
