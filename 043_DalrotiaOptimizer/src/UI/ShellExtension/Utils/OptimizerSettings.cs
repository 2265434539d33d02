/*
 * Reads one value from HKLM\SOFTWARE\Dalrotia\Optimizer\<section> and converts it to a string or
 * an int. If the key is missing, the value is missing, or the registry read throws, the caller's
 * default is returned.
 */
using System;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.UI.ShellExtension.Utils {
    public static class OptimizerSettings {
        private static object ReadValue(string sectionName, string valueName, object defaultValue) {
            object valueValue = defaultValue;
            try {
                // The 32-bit view makes 64-bit Windows read the WOW6432Node branch, whatever the
                // bitness of the host process.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey sectionKey = baseKey.OpenSubKey(string.Format(@"SOFTWARE\Dalrotia\Optimizer\{0}", sectionName))) {
                    if (sectionKey != null) {
                        object regValue = sectionKey.GetValue(valueName);
                        if (regValue != null) {
                            valueValue = regValue;
                        }
                    }
                }
            }
            catch {
                valueValue = defaultValue;
            }

            return valueValue;
        }

        public static string GetValue(string sectionName, string valueName, string defaultValue) {
            return Convert.ToString(ReadValue(sectionName, valueName, defaultValue));
        }

        public static int GetValue(string sectionName, string valueName, int defaultValue) {
            // The conversion runs outside ReadValue's try block, so a stored value that is not
            // numeric throws to the caller.
            return Convert.ToInt32(ReadValue(sectionName, valueName, defaultValue));
        }
    }
}
