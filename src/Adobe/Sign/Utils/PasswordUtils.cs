/*
 * Generates random passwords from a cryptographic random source. GeneratePassword draws letters
 * and digits, then inserts each missing character class at a random position. NextIndex supplies
 * every choice as a uniform index.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Adobe.Sign.Utils
{
    public class PasswordUtils
    {
        private static readonly string ALPHA_NUMERIC_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        private static readonly string PASSWORD_SYMBOL_CHARS = "!\"#$%&\'()*+,-./:;<=>?@[\\]^_`{|}~";
        private static readonly string ALPHA_UPPER_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private static readonly string ALPHA_LOWER_CHARS = "abcdefghijklmnopqrstuvwxyz";
        private static readonly string NUMERIC_CHARS = "0123456789";
        private static readonly int PASSWORD_MIN_LENGTH = 12;
        private static readonly RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();

        public static string GeneratePassword(int minLength)
        {
            StringBuilder password = new StringBuilder();
            // Requests below 12, including zero and negative values, are raised to 12, so the base
            // draw is never shorter than that.
            minLength = minLength < PASSWORD_MIN_LENGTH ? PASSWORD_MIN_LENGTH : minLength;
            for (int i = 0; i < minLength; i++)
            {
                password.Append(ALPHA_NUMERIC_CHARS.ElementAt(NextIndex(ALPHA_NUMERIC_CHARS.Length)));
            }
            bool hasLower = false, hasUpper = false, hasDigit = false, hasSymbol = false;
            string strPassword = password.ToString();
            // The base draw holds only letters and digits, so hasSymbol stays false and one symbol
            // is always inserted. A lowercase letter, uppercase letter or digit is added only when
            // the draw missed it, so the final length is the clamped minLength plus one to four.
            foreach (char c in strPassword)
            {
                if (char.IsLower(c))
                    hasLower = true;
                else if (char.IsUpper(c))
                    hasUpper = true;
                else if (char.IsDigit(c))
                    hasDigit = true;
                else if (PASSWORD_SYMBOL_CHARS.IndexOf(c) != -1)
                    hasSymbol = true;
                if (hasLower && hasUpper && hasDigit && hasSymbol)
                    break;
            }
            if (!hasLower)
                password.Insert(NextIndex(password.Length), ALPHA_LOWER_CHARS.ElementAt(NextIndex(ALPHA_LOWER_CHARS.Length)));
            if (!hasUpper)
                password.Insert(NextIndex(password.Length), ALPHA_UPPER_CHARS.ElementAt(NextIndex(ALPHA_UPPER_CHARS.Length)));
            if (!hasDigit)
                password.Insert(NextIndex(password.Length), NUMERIC_CHARS.ElementAt(NextIndex(NUMERIC_CHARS.Length)));
            if (!hasSymbol)
                password.Insert(NextIndex(password.Length), PASSWORD_SYMBOL_CHARS.ElementAt(NextIndex(PASSWORD_SYMBOL_CHARS.Length)));
            return password.ToString();
        }

        /// <summary>
        /// Returns an unbiased index in [0, maxValue) by rejection sampling: draws at or above the
        /// largest multiple of maxValue that fits in uint are redrawn. For maxValue 62,
        /// uint.MaxValue % 62 is 3, so limit is 4294967292 and only the top four values are
        /// discarded. Zero or negative input returns 0.
        /// </summary>
        private static int NextIndex(int maxValue)
        {
            if (maxValue <= 0)
                return 0;
            byte[] buffer = new byte[4];
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxValue);
            uint value;
            do
            {
                random.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);
            return (int)(value % (uint)maxValue);
        }
    }
}
