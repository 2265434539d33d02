namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    using Dalrotia.Optimizer.Common.Tools;
    using Resources.Text;
    using System.Reflection;

    /// <summary>
    /// Class for retrieving localized texts using localization IDs
    /// </summary>
    public static class LocalizationHelper
    {
        /// <summary>
        /// Returns the localized text corresponding to the provided ID
        /// </summary>
        /// <param name="id">ID of text to return</param>
        /// <returns>the localized text; the parameter itself if no text was found</returns>
        public static string TextFromId(string id)
        {
            string text;
            TextFromId(id, out text);
            return text;
        }

        /// <summary>
        /// Returns an icon character corresponding to given entry id
        /// </summary>
        public static char TextIconFromId(string id)
        {
            // Maps a category id to a glyph character of the icon font; the ids must match
            // exactly, with case.
            switch (id)
            {
                case "STR_CAT_BROWSERS": // browsers
                    return '9';
                case "STR_CAT_CACHE": // cache
                    return '!';
                case "STR_CAT_INTERNET_APPS": // browserplugins and other internet apps
                    return '6';
                case "STR_CAT_REGISTRY_JUNK":
                    return '4';
                case "STR_CAT_REPORT_LOGS":
                    return '1';
                case "STR_CAT_TEMP_FILES":
                    return 'W';
                case "STR_CAT_UNUSED_WIN_FILES":
                    return 'Y';
                case "STR_CAT_USAGE_HISTORY":
                    return '"';

                case "STR_SCAT_WINAPP2_APP":   // apps specific from winapp2
                    return '7';
                case "STR_SCAT_BACKUP_UNUSED_FP":
                    return 'M';
                case "STR_SCAT_WINAPP2_WIN_STORE":
                    return 'F';

                case "STR_CAT_RECYCLE_BIN":
                    return 'V';
                case "STR_CAT_BOOT_ITEMS": // boot items
                    return '8';
                case "STR_SCAT_DOWNLOADS":
                    return '<';
                // Unknown ids are logged and get a default glyph rather than failing.
                default:
                    Log.Warning(LogModule.Optimizer, "No special icon for category: " + id);
                    return 'e';  
            }
        }

        /// <summary>
        /// Returns the localized text corresponding to the provided ID
        /// </summary>
        /// <param name="id">ID of text to return</param>
        /// <param name="text">receives localized text</param>
        /// <returns>true if string was found; false if a fallback was used</returns>
        public static bool TextFromId(string id, out string text)
        {
            // The id itself is the fallback text, so callers always get something to show, even
            // when false is returned.
            text = id;
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            // Looks up a static property of the generated Localization class by name, ignoring
            // case, so a text id must equal a resource property name.
            PropertyInfo prop = typeof(Localization).GetProperty(
                id,
                BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy |
                BindingFlags.IgnoreCase);
            if (prop != null)
            {
                var res = prop.GetValue(null, null);
                if (res != null)
                {
                    text = (string)res;
                    return true;
                }
            }

            return false;
        }
    }
}
