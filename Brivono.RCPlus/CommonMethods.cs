/*
 * Formatting helpers for byte counts and SHA-1 hashes, with hex conversion both ways.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Brivono.RCPlus
{
    public static class CommonMethods
    {
        /// <summary>
        /// "512 B", "1.5 KiB" (si: "1.5 kB").
        /// </summary>
        public static string GetReadableByteCount(long bytes, bool si)
        {
            int unit = si ? 1000 : 1024;
            // Values strictly between -unit and unit stay in bytes and have no decimal.
            if (bytes < unit && bytes > -unit)
            {
                return bytes + " B";
            }
            // exp is the power of unit at or below the absolute value. For 1536 with 1024 the log
            // ratio is about 1.06, so exp is 1, the prefix is "Ki" and the text is "1.5 KiB". The
            // largest long gives exp 6, the last prefix letter.
            int exp = (int)(Math.Log(Math.Abs((double)bytes)) / Math.Log(unit));
            string pre = (si ? "kMGTPE" : "KMGTPE")[exp - 1] + (si ? "" : "i");
            // Negative counts keep their sign, as in "-1.5 KiB"; the result has one decimal and
            // uses the invariant culture.
            return string.Format(CultureInfo.InvariantCulture, "{0:0.0} {1}B", bytes / Math.Pow(unit, exp), pre);
        }

        /// <summary>
        /// SHA-1 of the data.
        /// </summary>
        public static byte[] ComputeHash(byte[] data)
        {
            using (var sha1 = SHA1.Create())
            {
                // SHA-1 always gives 20 bytes.
                return sha1.ComputeHash(data);
            }
        }

        /// <summary>
        /// Hex text to bytes; null or "" gives null.
        /// </summary>
        public static byte[] HashStringToBytes(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return null;
            }
            // Trimming comes after the empty test, so text of only white space gives an empty
            // array, not null. "0A1b" gives 0x0A, 0x1B, and a pair that is not hex throws
            // FormatException.
            hex = hex.Trim();
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("Invalid hash string.");
            }
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>
        /// Bytes to lower-case hex text; null gives "".
        /// </summary>
        public static string HashStringFromBytes(byte[] hash)
        {
            if (hash == null)
            {
                return "";
            }
            var sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                // The x2 format pads each byte to two lower-case digits, so 0x0A becomes "0a".
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
