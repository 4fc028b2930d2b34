/*
 * Converts between byte arrays and hexadecimal strings in reversed byte order, so the last byte of
 * the array is written first. Output uses uppercase digits, while parsing accepts both cases, so
 * ToByteArray(FromByteArray(x)) gives back x.
 */
using System;

namespace Briraria.Platform.Identity.Utils
{
    public static class ReverseHex
    {
        /// <summary>
        /// Indexed by a nibble value 0-15 to get its uppercase hex digit.
        /// </summary>
        private static char[] hexDigits = new char[] {
            '0', '1', '2', '3', '4', '5', '6', '7',
            '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        public static string FromByteArray(byte[] bytes)
        {
            char[] chars = new char[bytes.Length * 2];
            int i = 0;
            // Walks the array from its end, so { 0x01, 0xAB } becomes "AB01".
            for (int iBytes = bytes.Length - 1; iBytes >= 0; iBytes -= 1)
            {
                int b = bytes[iBytes];
                // High nibble first, then low nibble, so each byte keeps its usual two-digit
                // spelling.
                chars[i++] = hexDigits[b >> 4];
                chars[i++] = hexDigits[b & 0xF];
            }

            return new string(chars);
        }

        public static byte[] ToByteArray(string chars)
        {
            // Odd lengths throw; an empty string yields an empty array.
            if (chars.Length % 2 == 1)
            {
                throw new System.InvalidOperationException(
                    "Шестнадцатиричная строка должна иметь четное количество символов.");
            }
            byte[] bytes = new byte[chars.Length / 2];

            // Fills from the end so the first pair lands in the last byte; "AB01" gives { 0x01,
            // 0xAB }.
            int j = bytes.Length - 1;
            for (int i = 0; i < chars.Length; i += 2)
            {
                int n1 = FromHex(chars[i]) << 4;
                byte n2 = FromHex(chars[i + 1]);
                bytes[j--] = (byte)(n1 + n2);
            }

            return bytes;
        }

        /// <summary>
        /// Converts one hex digit to 0-15 by testing ASCII ranges in ascending order. Any other
        /// character, such as 'G' or a space, throws InvalidOperationException.
        /// </summary>
        private static byte FromHex(char c)
        {
            if (c < '0')
            {
                throw new System.InvalidOperationException(
                    "Значение должно быть шестнадцатиричной цифрой.");
            }
            if (c <= '9')
            {
                return (byte)(c - '0'); // обработка '0'..'9'
            }
            if (c < 'A')
            {
                throw new System.InvalidOperationException(
                    "Значение должно быть шестнадцатиричной цифрой.");
            }
            if (c <= 'F')
            {
                return (byte)((c - 'A') + 10); // обработка 'A'..'F'
            }
            if (c < 'a')
            {
                throw new System.InvalidOperationException(
                    "Значение должно быть шестнадцатиричной цифрой.");
            }
            if (c <= 'f')
            {
                return (byte)((c - 'a') + 10); // обработка 'a'..'f'
            }
            throw new System.InvalidOperationException(
                "Значение должно быть шестнадцатиричной цифрой.");
        }

    }
}
