/*
 * Login parameters for an external login, holding only optional string items.
 */
namespace Briraria.Platform.Identity.Model;

public  class LoginExternalModel : ILoginModel
{
    public Dictionary<string, string>? Items { get; set; }
}
