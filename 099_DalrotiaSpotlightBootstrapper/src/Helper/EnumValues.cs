/*
 * Returns each declared value of enum T as a typed array.
 */
using System;
using System.Linq;

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    public static class EnumValues
    {
        public static T[] GetAll<T>() where T : struct, Enum
        {
            return Enum.GetValues(typeof(T)).OfType<T>().ToArray();
        }
    }
}
