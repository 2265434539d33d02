namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Microsoft.Win32;
    using System.Collections.Generic;
    using Cin = Dalrotia.SystemSpeedup.Core.Common.Library;

    /// <summary>
    /// Service settings based on Registry flags
    /// Reads Keys based on profile name
    /// Reads Values based on service id (using naming map for readability)
    /// </summary>
    public class RegistryServiceSettings : IServiceSettingsManager
    {
        // HKLM\Software\Dalrotia\Speedup\Power Profiles\[ProfileName]
        // Keys
        //      [servicename]:dword 
        //              0: no effect
        //              1:stop
        public Dictionary<string, string> ServiceRegValues
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true, meaning the service may be stopped, whenever anything is missing: no name
        /// map, no mapped name, no profile key, no value or a value that is not a DWORD. Only a
        /// DWORD equal to 1 permits stopping, and any other DWORD returns false.
        /// </summary>
        private bool canStop(string profileName, string ServiceName)
        {
            if (ServiceRegValues == null)
            {
                Cin.Log.Error(Cin.LogModule.BoostProfiles, "canStop failed - no registry keys");
                return true;
            }

            string regName;
            // The map turns a service name into the readable registry value name used under the
            // profile key.
            if (!ServiceRegValues.TryGetValue(ServiceName, out regName))
            {
                // not found - we do not know if we can stop it so let's do the default
                Cin.Log.Spam(Cin.LogModule.BoostProfiles, "canStop - service not found:" + ServiceName);
                return true;
            }

            // The registry path is built from the profile name without any checks, so a profile
            // name containing backslashes points to a nested key.
            string key = @"Software\Dalrotia\Speedup\Power Profiles\" + profileName;
            string value = key + @"\" + regName;
            Cin.Log.Spam(Cin.LogModule.BoostProfiles, "canStop - lookup value: " + value);

            RegistryKey regkey = Registry.LocalMachine.OpenSubKey(key);
            if (regkey == null)
            {
                // not found - we do not know if we can stop it so let's do the default
                Cin.Log.Spam(Cin.LogModule.BoostProfiles, "canStop - key not found: " + key);
                return true;
            }
            object oregvalue = regkey.GetValue(regName);

            if (oregvalue == null)
            {
                // not found - we do not know if we can stop it so let's do the default
                Cin.Log.Spam(Cin.LogModule.BoostProfiles, "canStop - value not found: " + value);
                return true;
            }

            Cin.Log.Spam(Cin.LogModule.BoostProfiles, "canStop - value found: " + value + ": " + regkey.GetValue(regName));

            if (regkey.GetValueKind(regName) != RegistryValueKind.DWord)
            {
                // false value type? ignore it
                Cin.Log.Error(Cin.LogModule.BoostProfiles, "canStop failed - wrong value type: " + value + ": " + regkey.GetValueKind(regName));
                return true;
            }

            // The type check above makes this cast valid, because a DWORD value is returned as an
            // int.
            return (int)regkey.GetValue(regName) == 1;
        }

        #region IServiceSettingsManager Members

        public bool CanStopService(string profileName, string ServiceName)
        {
            bool retVal = canStop(profileName, ServiceName);
            Cin.Log.Verbose(Cin.LogModule.BoostProfiles, "CanStopService " + profileName + "\\" + ServiceName + " = " + retVal);
            return retVal;
        }

        #endregion
    }
}
