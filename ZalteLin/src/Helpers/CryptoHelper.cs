/*
 * Hashes a string one way. CfsEncode pads the input to 30 characters and multiplies
 * position-weighted character codes into a double. It then turns each three-character window of
 * that number's text into hex through CfsCode, and keeps every second hex digit from a middle
 * range. Mid and Asc are the one-based substring and character-code helpers the other methods
 * depend on.
 */
using System;
using System.Numerics;
using System.Text;

namespace ZalteLin.Helpers
{
    public static class CryptoHelper
    {
        public static string CfsEncode(string codeStr)
        {
            var paddedLength = 30;
            // Longer inputs are not cut here, but the product loop reads only the first 30
            // characters.
            var countnum = paddedLength - codeStr.Length;
            if (countnum > 0)
            {
                for (int x = 1; x <= countnum; x++)
                {
                    codeStr = codeStr + (char)21;
                }
            }

            var product = 1.0;
            for (int j = 1; j <= paddedLength; j++)
            {
                // For example, a padding character at position 2 adds the factor 30 + 21*2 = 72.
                var factor = paddedLength + Asc(Mid(codeStr, j, 1)) * j;
                product = product * factor;
            }

            codeStr = product.ToString();

            var cutstr = string.Empty;
            // The windows overlap: position o takes characters o to o+2, shrinking to one or two
            // characters near the end.
            for (int o = 1; o <= codeStr.Length; o++)
            {
                cutstr = cutstr + CfsCode(Mid(codeStr, o, 3));
            }

            var endcode = string.Empty;
            // Keeps hex characters 20, 22, 24 and onward up to the length minus 18, so a hex
            // string shorter than 38 characters gives an empty result.
            for (int p = 20; p <= cutstr.Length - 18; p += 2)
            {
                endcode += Mid(cutstr, p, 1);
            }

            return endcode;
        }

        /// <summary>
        /// Joins the decimal character codes into one number and prints it in uppercase hex. For
        /// example, "12" gives the codes 49 and 50, then "4950", then "1356".
        /// </summary>
        public static string CfsCode(string word)
        {
            var newStr = string.Empty;

            for (var i = 1; i <= word.Length; i++)
            {
                newStr += Asc(Mid(word, i, 1)).ToString();
            }

            return Hex(newStr);
        }

        private static string Hex(string number)
        {
            return Convert.ToString(Convert.ToInt64(number), 16).ToUpper();
        }

        private static int Asc(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                throw new ArgumentException("Length of argument 'str' must be greater than zero.");
            }
            return Asc(str[0]);
        }

        private static int Asc(char character)
        {
            var code = Convert.ToUInt16(character);
            if (code <= sbyte.MaxValue)
            {
                return code;
            }

            var encoding = Encoding.Unicode;
            var chars = new char[1]
            {
                character
            };
            var bytes = new byte[2];
            // A non-ASCII character takes its UTF-16 little-endian bytes with the first byte as
            // the high part. For example, U+00E9 gives the bytes E9 00 and returns 0xE900.
            return encoding.GetBytes(chars, 0, 1, bytes, 0) == 1 ? bytes[0] : bytes[0] << 8 | bytes[1];
        }

        private static string Mid(string str, int start, int length)
        {
            if (start <= 0)
            {
                throw new ArgumentException("Argument 'start' is not a valid value.");
            }
            if (length <= 0)
            {
                throw new ArgumentException("Argument 'length' is not a valid value.");
            }
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            if (start > str.Length)
            {
                return string.Empty;
            }
            // Positions are one-based. A start past the end gives an empty string, and a length
            // that runs past the end returns the rest: Mid("abcdef", 5, 3) is "ef".
            return start + length > str.Length ? str.Substring(start - 1) : str.Substring(start - 1, length);
        }
    }
}
