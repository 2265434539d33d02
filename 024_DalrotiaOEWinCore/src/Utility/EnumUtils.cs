/*
 * Generic helpers that parse enum values of T from strings and read their Description attributes.
 * The constraint cannot require an enum, so the defaulting and Try overloads call ValidateEnum
 * before entering their try blocks. A non-enum T therefore throws, instead of being swallowed as
 * an ordinary parse failure.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Dalrotia.OE.WinCore.Utility
{
    public static class EnumUtils<T> where T: struct, IConvertible 
    {
        /// <summary>
        /// Unlike the other overloads, this one neither validates T nor catches anything, so every
        /// exception from Enum.Parse reaches the caller.
        /// </summary>
        public static T Parse(string value, bool ignoreCase)
        {
            return (T) Enum.Parse(typeof (T), value, ignoreCase);
        }

        public static T Parse(string value, bool ignoreCase, T defaultValue)
        {
            ValidateEnum();
            try
            {
                return Parse(value, ignoreCase);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static bool TryParse(string value, bool ignoreCase, out T result)
        {
            ValidateEnum();
            try
            {
                result = Parse(value, ignoreCase);
                return true;
            }
            catch
            {
                result = default(T);
                return false;
            }
        }

        public static bool TryParse(string value, bool ignoreCase, out T? result)
        {
            ValidateEnum();
            try
            {
                result = Parse(value, ignoreCase);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }
        
        public static string GetDescription(T value)
        {
            // A value that is not a single named member, such as an undefined number, has no
            // matching field, so the attributes of default(T)'s member are used instead. If that
            // member has no description, the method still returns value.ToString().
            var fieldInfo = typeof(T).GetField(value.ToString()) ?? typeof(T).GetField(default(T).ToString());
            var attributes = (DescriptionAttribute[])(fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false));
            
            if (!attributes.Any())
            {
                return value.ToString(); 
            }

            return attributes.First().Description;
        }
        
        public static T ParseFromSnakeCase(string snakeCase)
        {
            if (snakeCase != null)
            {
                try
                {
                    // The converted name is matched ignoring case. Only ArgumentException, as for
                    // an unknown name, maps to default(T), and any other exception propagates.
                    return (T) Enum.Parse(typeof (T), snakeCase.SnakeCaseToCamelCase(), true);
                }
                catch (ArgumentException)
                {
                    return default(T);
                }
            }
            return default(T);
        }

        private static void ValidateEnum()
        {
            if (!typeof (T).IsEnum)
            {
                throw new ArgumentException(String.Format("The type {0} is not an enum type.", typeof(T)));
            }
        }
    }
}
