/*
 * Treats null, empty and whitespace-only strings alike: "  " trims to "" and gives true.
 */
namespace Dalrotia.OE.WinCore.Utility
{
    public static class StringUtil
    {
        public static bool IsNullOrWhiteSpace(string s)
        {
            if (s == null)
            {
                return true;
            }

            return string.IsNullOrEmpty(s.Trim());
        }
    }
}
