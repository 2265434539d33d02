/*
 * Converts the text used in tuning definitions into typed values for services, registry entries
 * and enable flags, and turns registry values back into that text. The string "(delete)" marks a
 * registry value that should be absent: deserializing passes it through unchanged, and serializing
 * null or that string gives it back. Numbers are written as 0x-prefixed uppercase hex and are read
 * back from either hex or decimal. Unsupported kinds and names throw with the offending input in
 * the message.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Globalization;
using System.Text.RegularExpressions;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
// using Dalrotia.PrivacyPal.Core.Host.Win32.Utils; (no such namespace in the first commit; nothing of it is used)
using Microsoft.Win32;

namespace Dalrotia.PrivacyPal.Core.Host.PrivacyProfile
{
    public static class TuningDefinitionsHelper
    {
        #region CommonHelpers
        /// <summary>
        /// Used only in error messages, so a null or blank input shows as "(empty)" instead of
        /// nothing.
        /// </summary>
        private static string Print(string s)
        {
            return string.IsNullOrWhiteSpace(s) ? "(empty)" : s;
        }

        /// <summary>
        /// Null-safe and case-insensitive, so "0X1F" counts as prefixed.
        /// </summary>
        private static bool HasHexPrefix(string s)
        {
            return s != null && s.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region ServiceStartMode

        public static ServiceStartMode DeserializeServiceStartMode(string s)
        {
            // Enum.Parse matches member names case-sensitively and also accepts numeric strings;
            // an unknown name throws ArgumentException.
            return (ServiceStartMode)Enum.Parse(typeof(ServiceStartMode), s);
        }
        #endregion

        #region RegistryValueKind
        /// <summary>
        /// A null argument returns false here rather than throwing.
        /// </summary>
        public static bool IsNoValue(string s)
        {
            return "(delete)".Equals(s);
        }
        public static object DeserializeRegistryValue(RegistryValueKind kind, string s)
        {
            // The sentinel comes back as a string for every kind, so callers get a string instead
            // of a number or byte array for a value that is to be removed.
            if (IsNoValue(s))
            {
                return s;
            }

            switch (kind)
            {
                case RegistryValueKind.String:
                    return s;
                // Only hex digits with an optional 0x prefix are accepted; spaces or separators
                // make the text fail the match and throw.
                case RegistryValueKind.Binary:
                    // Expects a format like this: 0xBF003A9C
                    if (!Regex.IsMatch(s, @"\A\b(0[xX])?[0-9a-fA-F]+\b\Z"))
                    {
                        throw new Exception("unsupported text format of a binary value");
                    }
                    // Cut off '0x'
                    if (HasHexPrefix(s))
                    {
                        s = s.Substring(2);
                    }
                    // An odd digit count is padded on the left so that each byte gets two digits:
                    // "0xABC" becomes "ABC", then "0ABC", which gives the bytes 0x0A and 0xBC.
                    if (s.Length % 2 == 1)
                    {
                        s = '0' + s;
                    }
                    int j;
                    byte[] buffer = new byte[s.Length / 2];
                    for (j = 0; j < s.Length / 2; j++)
                    {
                        buffer[j] = byte.Parse(s.Substring(j * 2, 2), System.Globalization.NumberStyles.HexNumber);
                    }
                    return buffer;
                case RegistryValueKind.DWord:
                    object val;
                    // Prefixed text is parsed as hex and other text as decimal, so "0x10" and "16"
                    // both give 16. Hex parsing keeps the sign bit, so "0xFFFFFFFF" gives -1.
                    try
                    {
                        // Expects hex string to have a format -> "0xFFFF"
                        val = HasHexPrefix(s) ? int.Parse(s.Substring(2), NumberStyles.HexNumber) : Convert.ToInt32(s);
                    }
                    catch (FormatException)
                    {
                        val = Convert.ToInt32(s);
                    }

                    return val;
                case RegistryValueKind.QWord:
                    // Follows the same rules as DWord, with 64-bit values.
                    try
                    {
                        //Expects a format like this: 0xA530FFFF008BF923FF89ACCCD914B33
                        val = HasHexPrefix(s) ? long.Parse(s.Substring(2), NumberStyles.HexNumber) : Convert.ToInt64(s);
                    }
                    catch (FormatException)
                    {
                        val = Convert.ToInt64(s);
                    }
                    return val;

                default:
                    throw new ArgumentOutOfRangeException("ValueType", kind, null);
            }
        }

        public static string SerializeRegistryValue(RegistryValueKind kind, object value)
        {
            try
            {
                // Null and the sentinel both serialize to "(delete)", which is the inverse of
                // DeserializeRegistryValue.
                if (value == null)
                {
                    return "(delete)";
                }
                if (value is string && IsNoValue((string)value))
                {
                    return "(delete)";
                }
                switch (kind)
                {
                    case RegistryValueKind.String:
                        return value.ToString();
                    case RegistryValueKind.Binary:
                        string TextValue = "0x";
                        // Each byte becomes two uppercase hex digits after the prefix: bytes 0x0A
                        // and 0xBC give "0x0ABC", which DeserializeRegistryValue reads back as the
                        // same two bytes.
                        foreach (byte ByteValue in value as IEnumerable<byte>)
                        {
                            TextValue = TextValue + ByteValue.ToString("X2");
                        }
                        return TextValue;
                    case RegistryValueKind.DWord:
                        // Ints are reinterpreted as unsigned, so negatives print in two's
                        // complement: -1 gives "0xFFFFFFFF". X2 only sets a minimum of two digits,
                        // so 5 gives "0x05" and 300 gives "0x12C".
                        return "0x" + (value is int ? unchecked((uint)(int)value) : Convert.ToUInt32(value)).ToString("X2");
                    case RegistryValueKind.QWord:
                        // Longs are reinterpreted as unsigned in the same way, so -1 gives sixteen
                        // F digits.
                        return "0x" + (value is long ? unchecked((ulong)(long)value) : Convert.ToUInt64(value)).ToString("X2");
                    default:
                        throw new ArgumentOutOfRangeException("ValueType", kind, null);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a Binary value that is not a byte sequence, is rethrown
                // with the kind and value in the message and the original error as the inner
                // exception.
                throw new Exception(string.Format("TuningDefinitionsHelper.SerializeRegistryValue k:{0} v:{1}", kind, value), ex);
            }
        }

        public static string GetRootKey(string s)
        {
            // Only the two abbreviations listed are accepted; null or any other name throws with
            // the printed input.
            switch (s)
            {
                case "HKLM":
                    return "HKEY_LOCAL_MACHINE";
                case "HKCU":
                    return "HKEY_USERS";
                default:
                    throw new Exception("Unsupported registry root key: " + Print(s));
            }
        }
        public static RegistryValueKind DeserializeRegistryValueKind(string s)
        {
            // Only these four type names are supported; other registry types such as REG_EXPAND_SZ
            // throw.
            switch (s)
            {
                case "REG_DWORD":
                    return RegistryValueKind.DWord;
                case "REG_QWORD":
                    return RegistryValueKind.QWord;
                case "REG_SZ":
                    return RegistryValueKind.String;
                case "REG_BINARY":
                    return RegistryValueKind.Binary;
                default:
                    throw new Exception("Unsupported RegistryValueKind: " + Print(s));
            }
        }

        #endregion

        #region Boolean
        public static bool EnabledToBool(string s)
        {
            // Matching is exact and case-sensitive, so "enabled" throws.
            switch (s)
            {
                case "Enabled":
                    return true;
                case "Disabled":
                    return false;
                default:
                    throw new Exception("Unsupported enable / disable type: " + Print(s));
            }
        }
        #endregion
    }
}
