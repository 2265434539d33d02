/*
 * Reads settings from HKLM\SOFTWARE\Dalrotia\Speedup\<section> in the 32-bit registry view. It
 * returns the caller's default when the key or value is missing or the read throws. Typed
 * overloads convert the raw registry object to a string or an integer.
 */
using System;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension.Utils
{
    public static class SpeedupSettings
    {
        private static object ReadValue(string sectionName, String valueName, object defaultValue)
        {
            var retval = defaultValue;
            try
            {
                // Registry32 makes a 64-bit host process read the same 32-bit view that a 32-bit
                // installer writes to.
                var installationKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                var rk = installationKey.OpenSubKey(String.Format(@"SOFTWARE\Dalrotia\Speedup\{0}", sectionName));
                if (rk != null)
                {
                    var value = rk.GetValue(valueName);
                    if (value != null)
                    {
                        retval = value;
                    }
                    rk.Close();
                }
                installationKey.Close();
            }
            catch (Exception)
            {
                retval = defaultValue;
            }
            return retval;
        }

        public static String GetValue(string sectionName, String valueName, String defaultValue)
        {
            var value = ReadValue(sectionName, valueName, defaultValue);
            // The result is null only when the default is null and nothing was read. A DWORD value
            // such as 5 becomes the text "5".
            return value == null ? null : Convert.ToString(value);
        }

        public static Int32 GetValue(string sectionName, String valueName, Int32 defaultValue)
        {
            // A string value such as "12" converts to 12. A non-numeric string throws
            // FormatException to the caller, because the conversion runs outside ReadValue's try.
            return Convert.ToInt32(ReadValue(sectionName, valueName, defaultValue));
        }
    }
}
