/*
 * Wraps the Version constructor as a non-throwing parse: "1.2.3" gives true, while null, "abc" or
 * "1" give false with result null.
 */
using System;

namespace Dalrotia.OE.WinCore.Utility
{
    public static class VersionHelper
    {
        public static bool TryParse(string strVersion, out Version result)
        {
            result = null;
            try
            {
                result = new Version(strVersion);
                return true;
            }
            catch
            { }

            return false;
        }
    }
}
