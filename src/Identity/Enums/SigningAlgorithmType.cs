namespace Briraria.Platform.Identity.Enums;

/// <summary>
/// Тип алгоритма подписи
/// </summary>
public enum SigningAlgorithmType
{	
	/// <summary>
    /// Используется алгоритм HMAC-SHA256
    /// </summary>
    HS256,
    
    /// <summary>
    /// Используется алгоритм HMAC-SHA384
    /// </summary>
    HS384,
        
    /// <summary>
    /// Используется алгоритм HMAC-SHA512
    /// </summary>
    HS512,
    
    /// <summary>
    /// Используется асимметричный алгоритм RS256 
    /// </summary>
    RS256,
    
    /// <summary>
    /// Используется асимметричный алгоритм RS384
    /// </summary>
    RS384,
    
    /// <summary>
    /// Используется асимметричный алгоритм RS512
    /// </summary>
    RS512,
    
    /// <summary>
    /// Используется алгоритм шифрования на эллиптических кривых 256
    /// </summary>
    ES256,
    
    /// <summary>
    /// Используется алгоритм шифрования на эллиптических кривых 384
    /// </summary>
    ES384,
    
    /// <summary>
    /// Используется алгоритм шифрования на эллиптических кривых 512
    /// </summary>
    ES512
}
