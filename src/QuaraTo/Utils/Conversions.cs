/*
 * Round-trips text through Base64 of its UTF-8 bytes, so the "binary" strings are Base64 text.
 */
using System;
using System.Text;

namespace QuaraTo.Utils
{
    class Conversions
    {
        public static string StringToBinary(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Input that is not valid Base64 throws FormatException.
        /// </summary>
        public static string BinaryToString(string binary)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(binary));
        }
    }
}
