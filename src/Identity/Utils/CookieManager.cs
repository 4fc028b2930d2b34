/*
 * Adapts ChunkingCookieManager to ICookieManager. ChunkingCookieManager splits large cookies into
 * several chunks when writing and joins them again when reading. Writes and deletes pass straight
 * through.
 */
using Briraria.Platform.Identity.Auth.Module.Extensions; 
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;

namespace Briraria.Platform.Identity.Utils;

public class CookieManager : ICookieManager
{
    private readonly ChunkingCookieManager _cookieManager = new();

    public void AppendResponseCookie(HttpContext context, string key, string value, CookieOptions options)
    {
        _cookieManager.AppendResponseCookie(context, key, value, options);
    }

    public void DeleteCookie(HttpContext context, string key, CookieOptions options)
    {
        _cookieManager.DeleteCookie(context, key, options);
    }

    public string GetRequestCookie(HttpContext context, string key)
    {
        var result = _cookieManager.GetRequestCookie(context, key);
        // A null or empty cookie is still returned unchanged; the only added effect is calling
        // SetNoSessionCookieMessage on the context.
        if (string.IsNullOrEmpty(result))
        {
            context.SetNoSessionCookieMessage();
        }
        
        return result;
    }
}
