/*
 * Hashes passwords with PBKDF2 (Rfc2898DeriveBytes) and checks them against stored hashes, in
 * either a string form or a byte-array form. Each stored value starts with a HashTypes marker,
 * which selects salt length, hash length, iteration count and digest from _dictDesc. New hashes
 * use the SHA-256 setting, while SHA-1 hashes still verify. The string form keeps salt and hash as
 * Base64 with padding removed; the byte form keeps raw bytes. Verification re-derives the hash
 * from the stored salt and compares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Briraria.Platform.Identity.Utils
{
public static class PasswordHashHelper
{
    public class PasswordHashHelperException : Exception
    {
        public PasswordHashHelperException(string message)
            : base(message)
        {

        }
    }

    /// <summary>
    /// Both types derive 20 bytes from a 20-byte salt; only the digest and iteration count differ.
    /// </summary>
    static PasswordHashHelper()
    {
        _dictDesc = new Dictionary<HashTypes, HashTypeDesc>
        {
            {
                HashTypes.Rfc2898_20_20,
                new HashTypeDesc
                {
                    SaltLength = 20,
                    HashLength = 20,
                    AlgorithmIterations = 1996,
                    HashAlgorithm = HashAlgorithmName.SHA1,
                }
            },
            {
                HashTypes.Rfc2898Sha256_20_20,
                new HashTypeDesc
                {
                    SaltLength = 20,
                    HashLength = 20,
                    AlgorithmIterations = 600000,
                    HashAlgorithm = HashAlgorithmName.SHA256,
                }
            }
        };
    }

    /// <summary>
    /// Each value is a character, stored as the first character or byte of a hash to identify its
    /// parameters.
    /// </summary>
    public enum HashTypes
    {
        // Rfc2898 Iterations = 1996 SaltLength = 20 HashLength = 20
        Rfc2898_20_20 = '.', //0x2e
        // Rfc2898 SHA-256 Iterations = 600000 SaltLength = 20 HashLength = 20
        Rfc2898Sha256_20_20 = '$' //0x24
    };

    private class HashTypeDesc
    {
        internal int SaltLength { get; set; }
        internal int HashLength { get; set; }
        internal int AlgorithmIterations { get; set; }
        internal HashAlgorithmName HashAlgorithm { get; set; }

        /// <summary>
        /// Padded Base64 length: every started group of 3 bytes becomes 4 characters, so 20 bytes
        /// gives (6 + 1) * 4 = 28.
        /// </summary>
        static int UUELength(int bytesLength)
        {
            return (bytesLength / 3 + (bytesLength % 3 > 0 ? 1 : 0)) * 4;
        }

        /// <summary>
        /// Number of '=' characters Base64 appends: 0, 2 or 1 for lengths with remainder 0, 1 or 2
        /// modulo 3, so 20 bytes gives 1.
        /// </summary>
        static int UUEBackSymbols(int length)
        {
            return (3 - (length % 3)) % 3;
        }

        internal int UUESaltLength
        {
            get
            {
                return UUELength(this.SaltLength);
            }
        }

        internal int UUEHashLength
        {
            get
            {
                return UUELength(this.HashLength);
            }
        }

        internal int UUEBackSymbolsSaltLength
        {
            get
            {
                return UUEBackSymbols(this.SaltLength);
            }
        }

        internal int UUEBackSymbolsHashLength
        {
            get
            {
                return UUEBackSymbols(HashLength);
            }
        }

        /// <summary>
        /// Base64 length as stored, without padding: 28 - 1 = 27 characters for the 20-byte salt.
        /// </summary>
        internal int StrSaltLength
        {
            get
            {
                return UUESaltLength - UUEBackSymbolsSaltLength;
            }
        }

        internal int StrHashLength
        {
            get
            {
                return UUEHashLength - UUEBackSymbolsHashLength;
            }
        }
    }

    private static readonly Dictionary<HashTypes, HashTypeDesc> _dictDesc;

    /// <summary>
    /// The SHA-1 type is never produced here; it is only accepted when verifying.
    /// </summary>
    private static HashTypes GetCurrentHashType()
    {
        return HashTypes.Rfc2898Sha256_20_20;
    }

    /// <summary>
    /// Matches the marker character against every HashTypes value; an unknown marker throws instead
    /// of falling back to a type.
    /// </summary>
    private static HashTypes DetectHashType(char c)
    {
        foreach (var ht in (HashTypes[])Enum.GetValues(typeof(HashTypes)))
            if ((int)ht == c)
                return ht;

        throw new PasswordHashHelperException("Недопустимый символ в хеше пароля.");
    }

    private static HashTypeDesc GetHashTypeDesc(HashTypes hashType)
    {
        HashTypeDesc ret;
        if (_dictDesc.TryGetValue(hashType, out ret))
            return ret;

        throw new PasswordHashHelperException("Неподдерживаемый алгоритм хешировния.");
    }

    /// <summary>
    /// Encodes the derived bytes in Base64, checks the padded length (28 for 20 bytes) and drops
    /// the padding, giving the 27-character form that is stored.
    /// </summary>
    private static string ComputePasswordHash(HashTypes hashType, byte[] salt, string password)
    {
        var hashTypeDesc = GetHashTypeDesc(hashType);
        var rawHash = ComputePasswordHashAsBytes(hashType, salt, password);
        var largeEncHash = Convert.ToBase64String(rawHash);

        if (largeEncHash.Length != hashTypeDesc.UUEHashLength)
        {
            throw new PasswordHashHelperException("Ошибка длины получившейся строки.");
        }

        return largeEncHash.Substring(0, hashTypeDesc.StrHashLength);
    }

    private static byte[] ComputePasswordHashAsBytes(HashTypes hashType, byte[] salt, string password)
    {
        var hashTypeDesc = GetHashTypeDesc(hashType);

        using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, hashTypeDesc.AlgorithmIterations, hashTypeDesc.HashAlgorithm))
        {
            return pbkdf2.GetBytes(hashTypeDesc.HashLength);
        }
    }

    /// <summary>
    /// Builds the string form as marker, unpadded salt, unpadded hash. With current settings that
    /// is 1 + 27 + 27 = 55 characters, starting with '$'.
    /// </summary>
    public static string NewDbHash(string password)
    {
        var ht = GetCurrentHashType();
        var desc = GetHashTypeDesc(ht);
        var saltByte = new byte[desc.SaltLength];
        string largeEncSalt; // В формате Base64
        using (var r = RandomNumberGenerator.Create())
        {
            r.GetBytes(saltByte);
            largeEncSalt = Convert.ToBase64String(saltByte);

            if (largeEncSalt.Length != desc.UUESaltLength)
            {
                throw new PasswordHashHelperException("Ошибка длины получившейся строки.");
            }
        }

        return ((char)ht)
            + largeEncSalt.Substring(0, desc.StrSaltLength)
            + ComputePasswordHash(ht, saltByte, password);
    }

    ///<summary> Создает хэш пароля и возвращает его в виде <code>byte[]</code></summary>
    public static byte[] NewDbHashAsBytes(string password)
    {
        var ht = GetCurrentHashType();
        var desc = GetHashTypeDesc(ht);
        var htAsByteArray = new[]{Convert.ToByte((char)ht)};
        var saltByte = new byte[desc.SaltLength];
        using (var r = RandomNumberGenerator.Create())
            r.GetBytes(saltByte);

        var pwdByte = ComputePasswordHashAsBytes(ht, saltByte, password);

        // Layout is one marker byte, the raw salt, then the raw hash: 1 + 20 + 20 = 41 bytes with
        // current settings.
        return htAsByteArray.Concat(saltByte).Concat(pwdByte).ToArray();
    }

    /// <summary>
    /// The marker is read from the first character, so an empty string fails at indexing before any
    /// length check.
    /// </summary>
    public static bool ConfirmPassword(string dbHash, string password)
    {
        // тип хеша
        var hashType = DetectHashType(dbHash[0]);
        // параметры хеширования
        var hashTypeDesc = GetHashTypeDesc(hashType);
        // убедимся в правильности длины строки
        if (1 + hashTypeDesc.StrSaltLength + hashTypeDesc.StrHashLength != dbHash.Length)
        {
            throw new PasswordHashHelperException("Ошибка длины проверяемого хеша.");
        }

        // Restores the '=' padding removed at hashing time so FromBase64String can decode the 27
        // salt characters back to 20 bytes.
        var encodedSalt = dbHash.Substring(1, hashTypeDesc.StrSaltLength) 
                + new string('=', hashTypeDesc.UUEBackSymbolsSaltLength);

        // Everything after the salt is the stored hash; it is compared with a fresh hash computed
        // the same way from the decoded salt.
        return dbHash.Substring(1 + hashTypeDesc.StrSaltLength) == ComputePasswordHash(
            hashType,
            Convert.FromBase64String(
                encodedSalt
            ),
            password);
    }

    ///<summary> Проверяет пароль на соответствие хэшу, переданному в виде byte[] </summary>
    public static bool ConfirmPassword(byte[] dbHash, string password)
    {
        //тип хеша
        var hashType = DetectHashType(Convert.ToChar(dbHash[0]));
        //параметры хеширования
        var hashTypeDesc = GetHashTypeDesc(hashType);
        // The salt occupies indices 1 through SaltLength (1..20). The rest must be exactly
        // HashLength bytes, so a valid array is 41 bytes long.
        var saltSubArray = dbHash[1..(hashTypeDesc.SaltLength + 1)];
        var hashSubArray = dbHash[(1 + hashTypeDesc.SaltLength)..];
        //убедимся в правильности длины строки
        if (hashSubArray.Length != hashTypeDesc.HashLength)
        {
            throw new PasswordHashHelperException("Ошибка длины проверяемого хеша.");
        }

        var computedPwdByte = ComputePasswordHashAsBytes(hashType, saltSubArray, password);

        // Returns false at the first differing byte; computedPwdByte always has HashLength bytes,
        // matching the checked length.
        for (int i = 0; i < hashSubArray.Length; i++)
        {
            if (hashSubArray[i] != computedPwdByte[i])
            {
                return false;
            }
        }

        return true;
    }
}
}
