/*
 * Round-trips strings through Base64 of their UTF-8 bytes; decoding invalid Base64 throws
 * FormatException, and null input throws ArgumentNullException.
 */
using System;

namespace Dalrotia.Common.Mixpanel.Extensions
{
    internal static class StringExtensions
    {
        public static string Base64Encode(this string source) =>
            Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(source));

        public static string Base64Decode(this string source)
        {
            var decodedStringBytes = Convert.FromBase64String(source);
            return System.Text.Encoding.UTF8.GetString(decodedStringBytes);
        }
    }
}
