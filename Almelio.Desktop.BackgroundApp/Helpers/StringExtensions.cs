/*
 * Provides string extension helpers for MD5 hex hashing and Base64 over UTF-8 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Almelio.Desktop.BackgroundApp.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Uppercase hex, two characters per byte, as the installer and the reporter write it.
        /// </summary>
        public static string ByteArrToString(this byte[] byteArr)
        {
            var ret = new StringBuilder();
            foreach (var b in byteArr)
                ret.Append(b.ToString("X2"));
            return ret.ToString();
        }

        public static string CalculateMD5HashFromString(this string input)
        {
            using (var md5 = MD5.Create())
                return md5.ComputeHash(Encoding.ASCII.GetBytes(input)).ByteArrToString();
        }

        public static string EncodeTo64(this string toEncode)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncode));
        }

        public static string DecodeFrom64(this string encodedData)
        {
            // Null decodes as empty and returns an empty string; text that is not valid Base64
            // throws FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(encodedData ?? string.Empty));
        }
    }
}
