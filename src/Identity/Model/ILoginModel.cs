namespace Briraria.Platform.Identity.Model;

/// <summary>
/// Базовая модель входа
/// </summary>
public interface ILoginModel
{
    /// <summary>
    /// Параметры
    /// </summary>
    Dictionary<string, string> Items { get; set; }
}
