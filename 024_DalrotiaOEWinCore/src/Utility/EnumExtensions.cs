using System;

namespace Dalrotia.OE.WinCore.Utility
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Using this method a enum attribute can be accessed
        /// </summary>
        /// <typeparam name="T">Input type must be an enum</typeparam>
        /// <param name="enumVal">The Enum object</param>
        /// <returns>Returns the Enum Attribute</returns>
        public static T GetAttributeOfType<T>(this Enum enumVal) where T : Attribute
        {
            var type = enumVal.GetType();
            var memInfo = type.GetMember(enumVal.ToString());
            var attributes = memInfo[0].GetCustomAttributes(typeof(T), false);
            return (attributes.Length > 0) ? (T)attributes[0] : null;
        }
    }
}
