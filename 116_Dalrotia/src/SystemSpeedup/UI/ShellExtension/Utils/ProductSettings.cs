using System;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension.Utils
{
    /// <summary>
    /// Reads settings from HKLM\SOFTWARE\Dalrotia\Speedup\&lt;section&gt; in the 32-bit registry
    /// view, whatever the bitness of the Explorer process.
    /// </summary>
    public static class ProductSettings
    {
        /// <summary>
        /// Reads a value from the Windows registry
        /// </summary>
        /// <param name="sectionName">Section where the value is placed</param>
        /// <param name="valueName">Value to read</param>
        /// <param name="defaultValue">Default value to return if not read successfully</param>
        /// <returns>the value read or <c>defaultValue</c> if unsuccessful</returns>
        private static object ReadValue(string sectionName, string valueName, object defaultValue)
        {
            object result = defaultValue;

            try
            {
                // Registry32 is fixed so that a 64-bit Explorer reads the same WOW6432Node keys
                // that a 32-bit installer writes.
                var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
                var myKey = baseKey.OpenSubKey(String.Format(@"SOFTWARE\Dalrotia\Speedup\{0}", sectionName));
                if (myKey != null)
                {
                    var readValue = myKey.GetValue(valueName);
                    if (readValue != null)
                    {
                        result = readValue;
                    }

                    myKey.Close();
                }

                baseKey.Close();
            }
            catch (Exception)
            {
                result = defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Overload default reader for strings.
        /// </summary>
        /// <param name="sectionName">Section where the value is read from.</param>
        /// <param name="valueName">Value to read.</param>
        /// <param name="defaultValue">Default value to return if not read successfully.</param>
        /// <returns></returns>
        public static string GetValue(string sectionName, string valueName, string defaultValue)
        {
            // A non-string value such as a DWORD becomes its text form; a null default with no
            // stored value stays null (Convert.ToString would give "", which HasAllMyAEntries misreads).
            var value = ReadValue(sectionName, valueName, defaultValue);
            return value == null ? null : Convert.ToString(value);
        }

        /// <summary>
        /// Overload default reader for integers.
        /// </summary>
        /// <param name="sectionName">Section where the value is read from.</param>
        /// <param name="valueName">Value to read.</param>
        /// <param name="defaultValue">Default value to return if not read successfully.</param>
        /// <returns></returns>
        public static int GetValue(string sectionName, string valueName, int defaultValue)
        {
            // A string value holding digits converts; non-numeric text throws FormatException to
            // the caller, since only the read itself is guarded.
            return Convert.ToInt32(ReadValue(sectionName, valueName, defaultValue));
        }
    }
}
