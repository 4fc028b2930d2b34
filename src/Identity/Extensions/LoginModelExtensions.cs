using System.Net;
using System.Text.Json;
using Briraria.Platform.Identity.Authentication;
using Briraria.Platform.Identity.Model;

namespace Briraria.Platform.Identity.Extensions;
/// <summary>
/// Extension для ILoginModel
/// </summary>
public static class LoginModelExtensions
{
    /// <summary>
    /// URL возврата
    /// </summary>
    public const string RETURN_URL = "RETURN_URL";
    /// <summary>
    /// Наименование внешнего провайдера аутентификации
    /// </summary>
    public const string EXTERNAL_PROVIDER = "EXTERNAL_PROVIDER";
    /// <summary>
    /// Идентификатор клиента аутентификации
    /// </summary>
    public const string CLIENT_CLAIM_ID = "CLIENT_CLAIM_ID";

    /// <summary>
    /// Тип аутентификации
    /// </summary>
    public const string AUTH_TYPE = "AUTH_TYPE";

    /// <summary>
    /// Наименование приложения
    /// </summary>
    public const string APP_NAME = "app";

    /// <summary>
    /// Конверитирует список параметров аутентификации в формат json
    /// </summary>
    public static string ModelItemsToJson(this ILoginModel model)
    {
        // Null Items gives "" rather than "{}". SetModelItemsFromJson turns "" back into an empty
        // dictionary.
        if (model.Items != null)
            return JsonSerializer.Serialize(model.Items);
        return "";
    }

    /// <summary>
    /// Выполняет парсинг параметров аутентификации из Json
    /// </summary>
    public static void SetModelItemsFromJson(this ILoginModel model, string? items)
    {
        // Null or whitespace input produces an empty dictionary. Text that is not valid JSON makes
        // JsonSerializer throw.
        model.Items = string.IsNullOrWhiteSpace(items) ?
            new Dictionary<string, string>() :
            JsonSerializer.Deserialize<Dictionary<string, string>>(items)!;
    }

    /// <summary>
    /// Получение URL возврата
    /// </summary>
    public static string? ReturnUrl(this ILoginModel model)
    {
        // Null Items or a missing key returns null instead of throwing; the other item getters
        // below follow the same rule.
        if (model.Items == null || !model.Items.ContainsKey(RETURN_URL))
            return null;
        return FixReturnUrl(model.Items[RETURN_URL]);
    }

    /// <summary>
    /// Получение наименования внешнего провайдера аутентификации
    /// </summary>
    public static string? ExternalProvider(this ILoginModel model)
    {
        if (model.Items == null || !model.Items.ContainsKey(EXTERNAL_PROVIDER))
            return null;
        return model.Items[EXTERNAL_PROVIDER];
    }

    /// <summary>
    /// Получение идентификатора клиента аутентификации
    /// </summary>
    public static string? ClientClaimId(this ILoginModel model)
    {
        if (model.Items == null || !model.Items.ContainsKey(CLIENT_CLAIM_ID))
            return null;
        return model.Items[CLIENT_CLAIM_ID];
    }

    /// <summary>
    /// Получение типа аутентификации
    /// </summary>
    public static string? GetAuthType(this ILoginModel model)
    {
        if (model.Items == null || !model.Items.ContainsKey(AUTH_TYPE))
            return null;
        return model.Items[AUTH_TYPE];
    }

    /// <summary>
    /// Проверка типа аутентификации 
    /// </summary>
    public static bool IsAuthTypeJwt(this ILoginModel model) =>
        model.GetAuthType() == BrirariaAuthenticationDefaults.AuthTypeJwt;

    /// <summary>
    /// Получить схему аутентификации по умолчанию
    /// </summary>
    /// <param name="identityManager">идентификатор менеджер</param>
    public static string GetDefaultScheme(this ILoginModel model, IBrirariaIdentityManager identityManager)
    {
        // Any AUTH_TYPE other than exactly "Jwt", including a missing one, selects the cookie
        // default scheme.
        if (!model.IsAuthTypeJwt())
            return identityManager.GetDefaultScheme();
        return identityManager.GetDefaultJwtScheme();
    }

    /// <summary>
    /// Получение наименования приложения
    /// </summary>
    public static string? GetAppName(this ILoginModel model)
    {
        if (model.Items == null || !model.Items.ContainsKey(APP_NAME))
            return null;
        return model.Items[APP_NAME];
    }
    /// <summary>
    /// Обработка URL возврата
    /// </summary>
    /// <param name="returnUrl">URL</param>
    static string? FixReturnUrl(string? returnUrl)
    {
        // Null, empty or whitespace-only values are returned unchanged without adding a leading
        // slash.
        if (string.IsNullOrWhiteSpace(returnUrl))
            return returnUrl;
        // Такое может быть, если это просто относительный URL, если нет начального '/'
        if (!returnUrl.StartsWith('/') && !returnUrl.StartsWith("http"))
            returnUrl = "/" + returnUrl;

        // Если есть якоря
        if (returnUrl.Contains('#'))
        {
            // Splitting with count 2 keeps any later '#' inside the fragment, and only the
            // fragment is encoded. For example, "home#a b" becomes "/home#a+b".
            var arr = returnUrl.Split('#', count: 2);
            return arr[0] + "#" + WebUtility.UrlEncode(arr[1]);
        }

        return returnUrl;
    }
}
