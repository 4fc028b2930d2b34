namespace Briraria.Platform.Identity;

/// <summary>
/// Результат создания сессий
/// </summary>
public struct SessionCreateResult
{
    /// <summary>
    /// Успешность создания сессии
    /// </summary>
    public bool IsSuccess { get; }

    /// <summary>
    /// Идентификатор сессии
    /// </summary>
    public string? Sid { get; }

    /// <summary>
    /// The internal constructor lets only this assembly build results; others use Success or Fail.
    /// </summary>
    internal SessionCreateResult(bool isSuccess, string? sid = null)
    {
        IsSuccess = isSuccess;
        Sid = sid;
    }

    public static SessionCreateResult Success(string sid)
    {
        return new SessionCreateResult(true, sid);
    }

    public static SessionCreateResult Fail()
    {
        // A failed result carries no Sid.
        return new SessionCreateResult(false);
    }
}
