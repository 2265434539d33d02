/*
 * Lists the names of the Internet Settings security zones whose active scripting value in the
 * registry equals "0". Each zone number is used as a subkey under Internet Settings\Zones, read
 * from the hive given to the constructor.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;
using Microsoft.Win32;

namespace Dalrotia.OE.UiCore {
    public class JavaScriptDetector : IJavaScriptDetector {
        /// <summary>
        /// Keys are the zone subkey names that are read; values are the names returned to the
        /// caller.
        /// </summary>
        private static readonly Dictionary< string, string > InternetSettingsZones = new Dictionary< string, string> { { "0", "My Computer" }, { "1", "Local Intranet Zone" }, { "2", "Trusted sites Zone" }, { "3", "Internet Zone" }, { "4", "Restricted Sites Zone" } };
        private static readonly string ActiveScriptingValueName = "1400";
        private static readonly string ActiveScriptingValueEnabled = "0";

        private readonly IRegistryAccess registryAccess;
        private readonly RegistryHive registryHive;

        public JavaScriptDetector( IRegistryAccess registryAccess, RegistryHive registryHive ) {
            this.registryAccess = registryAccess;
            this.registryHive = registryHive;
            // The hive is also set on the shared registry accessor, which may be changed by other
            // users between calls.
            this.registryAccess.RegistryHive = registryHive;
        }

        /// <summary>
        /// The iterator is lazy, so nothing is read until enumeration. A zone whose value is
        /// missing or anything but "0" is left out.
        /// </summary>
        public IEnumerable<string> GetInternetSettingsZonesJavascriptIsEnabled() {
            foreach ( var internetSettingsZone in InternetSettingsZones.Keys ) {
                // Reset on every pass, so the settings are always read from the hive the
                // constructor set.
                this.registryAccess.RegistryHive = this.registryHive;
                var value = this.registryAccess.GetValue( @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\" + internetSettingsZone, ActiveScriptingValueName );
                if ( value == ActiveScriptingValueEnabled ) {
                    yield return InternetSettingsZones[ internetSettingsZone ];
                }
            }
        }
    }
}
