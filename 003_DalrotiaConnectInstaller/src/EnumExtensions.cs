/*
 * Reads an attribute of type T from the enum member that matches a value's name, returning null
 * when the member or the attribute is missing.
 */
using System;
using System.Linq;
using System.Reflection;


namespace Dalrotia.Connect.Installer
{
	public static class EnumExtensions
	{
		public static T GetAttribute<T>(this Enum enumValue) where T : Attribute
		{
			MemberInfo member = enumValue.GetType().GetMember(enumValue.ToString()).FirstOrDefault();
			if (member != null)
			{
				return (T)member.GetCustomAttributes(typeof(T), false).FirstOrDefault();
			}

			return null;
		}
	}
}
