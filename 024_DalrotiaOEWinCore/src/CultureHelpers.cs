/*
 * Strips the parenthesised region from a culture's English name, so "German (Germany)" becomes
 * "German", with index - 1 also dropping the space.
 */
using System.Globalization;

namespace Dalrotia.OE.WinCore
{
    public static class CultureHelpers
    {
        public static string GetEnglishLanguageName(CultureInfo cultureInfo)
        {
            var languageName = cultureInfo.EnglishName;
            var index = languageName.IndexOf('(');
            if (index != -1)
            {
                languageName = languageName.Substring(0, index - 1);
            }
            return languageName;
        }
    }
}
