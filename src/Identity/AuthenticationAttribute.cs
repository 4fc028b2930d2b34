/*
 * Attribute-based authorization filter that rejects a request with the unauthorized result when
 * the user id read from the principal is null or empty.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Briraria.Platform.Identity.Auth.Module.Extensions;

namespace Briraria.Platform.Identity;

[Obsolete("Используйте Authentication из Briraria.Platform.Identity.Auth.Module")]
public class AuthenticationAttribute : Attribute, IAuthorizationFilter {
    public void OnAuthorization(AuthorizationFilterContext context) {
        // Setting Result stops the request before the action runs.
        if (string.IsNullOrEmpty(context.HttpContext.User.GetUserIdRegular()))
            context.Result = context.HttpContext.UnauthorizedWithDetails();
    }
}
