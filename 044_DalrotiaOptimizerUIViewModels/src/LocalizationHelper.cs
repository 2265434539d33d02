/*
 * Turns resource ids into display text by looking up a same-named public static property on the
 * Localization resource class, and maps category ids to single icon characters. Both lookups fail
 * soft: the text lookup hands back the id itself, and the icon lookup logs a warning and returns a
 * default character.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.UI.Resources.Text;


    public static class LocalizationHelper
    {
        public static string TextFromId(string id)
        {
            string result;
            TextFromId(id, out result);
            return result;
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any id outside the listed categories, including
        /// null, logs a warning and yields 'e'.
        /// </summary>
        public static char TextIconFromId(string id)
        {
            switch (id)
            {
                case "STR_CAT_BROWSERS":
                    return '9';

                case "STR_CAT_CACHE":
                    return '!';

                case "STR_CAT_INTERNET_APPS":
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

                case "STR_SCAT_WINAPP2_APP":
                    return '7';

                case "STR_SCAT_BACKUP_UNUSED_FP":
                    return 'M';

                case "STR_SCAT_WINAPP2_WIN_STORE":
                    return 'F';

                case "STR_CAT_RECYCLE_BIN":
                    return 'V';

                case "STR_CAT_BOOT_ITEMS":
                    return '8';

                default:
                    Log.Warning(Dalrotia.Optimizer.Common.Tools.LogModule.UISERVICE, "No special icon for category: " + id);
                    return 'e';
            }
        }

        public static bool TextFromId(string id, out string text)
        {
            // The id is preset as the output, so every false return still leaves usable text; for
            // example, an unknown "STR_X" comes back as "STR_X".
            text = id;

            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            var type = typeof(Dalrotia.Optimizer.UI.Resources.Text.Localization);

            // IgnoreCase lets "ok" find Localization.OK; only public static properties are
            // considered.
            var pi = type.GetProperty(
                id,
                System.Reflection.BindingFlags.IgnoreCase
                | System.Reflection.BindingFlags.FlattenHierarchy
                | System.Reflection.BindingFlags.Static
                | System.Reflection.BindingFlags.Public);

            if (pi == null)
            {
                return false;
            }

            var result = pi.GetValue(null, null);

            if (result == null)
            {
                return false;
            }

            text = (string)result;
            return true;
        }
    }
}
