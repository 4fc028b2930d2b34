/*
 * Base login parameters that carry a code and optional extra string items.
 */
namespace Briraria.Platform.Identity.Model;

public class LoginConditionParamsModelBase : ILoginModel
{
    public string? Code { get; set; }

    public Dictionary<string, string>? Items { get; set; }
}
