/*
 * Reads the guard password setting from the antivirus configuration INI file through the Win32
 * GetPrivateProfileInt call.
 */
using System.Runtime.InteropServices;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.AvConnector
{
    internal class AvConfiguration
    {
        public static bool IsGuardPasswordProtected()
        {
            // Tests bit 0x0010 of COMMON/SecurityExtension; a missing key or file yields the
            // default 0 and so false. For example, a value of 17 gives 17 & 16 = 16 and returns
            // true.
            return (GetConfigurationValueUint("COMMON", "SecurityExtension", 0) & 0x0010) != 0;
        }

        protected static uint GetConfigurationValueUint(string section, string key, int defaultValue)
        {
            return NativeMethods.GetPrivateProfileInt(section, key, defaultValue, AvProductInfo.ConfigurationFilePath);
        }

        protected class NativeMethods
        {
            [DllImport("kernel32.dll", SetLastError = false, EntryPoint = "GetPrivateProfileInt", CharSet = CharSet.Unicode)]
            public static extern uint GetPrivateProfileInt(
                string appName,
                string keyName,
                int defaultValue,
                string fileName
            );
        }
    }
}
