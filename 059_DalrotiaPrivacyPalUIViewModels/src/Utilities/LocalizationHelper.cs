/*
 * Looks up localized strings by property name on Resources.Text.Localization through reflection.
 * The two-argument TextFromId matches public static properties case-insensitively, defaults text
 * to the id itself, and returns true only when the property exists with a non-null value. The
 * single-argument overload returns that text, so an unknown, null or empty id comes back
 * unchanged.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels.Utilities
{
    using System.Reflection;

    public static class LocalizationHelper
    {
        public static string TextFromId(string id)
        {
            string TempStr;

            TextFromId(id, out TempStr);

            return TempStr;
        }

        public static bool TextFromId(string id, out string text)
        {
            text = id;

            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            var Property = typeof(Resources.Text.Localization).GetProperty(id,
                                                                           BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreCase |
                                                                           BindingFlags.FlattenHierarchy);
            if (Property != null)
            {
                // The target is null because the property is static.
                var Value = Property.GetValue(null, null);
                if (Value != null)
                {
                    text = (string)Value;

                    return true;
                }
            }
            return false;
        }
    }
}
