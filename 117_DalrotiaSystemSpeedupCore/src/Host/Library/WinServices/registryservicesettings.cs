/*
 * Answers, per profile and service, whether that profile may stop the service, using an override
 * stored in the local machine registry. ServiceRegValues maps each service name to the registry
 * value name to look up. It must be filled, as the profile parser does, before any answer can come
 * from the registry.
 */
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Win32;
using System.Collections.Generic;


namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    /// <summary>
    /// Per-profile overrides live under HKLM\Software\Dalrotia\Speedup\Power
    /// Profiles\&lt;profile&gt;. The value name for each service comes from the Registry-Setting
    /// column.
    /// </summary>
    public class RegistryServiceSettings : IServiceSettingsManager
    {
        public Dictionary<string, string> ServiceRegValues { get; set; }


        /// <summary>
        /// Returns true whenever no override is found: no map, a service absent from the map, a
        /// missing profile key, a missing value, or a value that is not a DWORD. Only a DWORD can
        /// give another answer: 1 gives true and any other number, such as 0, gives false.
        /// </summary>
        private bool canStop( string profileName, string ServiceName )
        {
            if ( ServiceRegValues == null )
            {
                Log.Error( LogModule.LogModuleServices, "canStop failed - no registry keys" );
                return true;
            }

            string regValue;
            if ( !ServiceRegValues.TryGetValue( ServiceName, out regValue ) )
            {
                Log.Spam( LogModule.LogModuleServices, "canStop - service not found:" + ServiceName );
                return true;
            }

            const string RegistryProfileKey = @"Software\Dalrotia\Speedup\Power Profiles";
            var targetOrigName = RegistryProfileKey + @"\" + profileName;
            var target = targetOrigName + @"\" + regValue;
            Log.Spam( LogModule.LogModuleServices, "canStop - lookup value: " + target );
            // The key is opened read-only, because OpenSubKey is called without the writable flag.
            RegistryKey key = Registry.LocalMachine.OpenSubKey( targetOrigName );
            if ( key == null )
            {
                Log.Spam( LogModule.LogModuleServices, "canStop - key not found: " + targetOrigName );
                return true;
            }
            if ( key.GetValue( regValue ) == null )
            {
                Log.Spam( LogModule.LogModuleServices, "canStop - value not found: " + target );
                return true;
            }
            else
            {
                Log.Spam( LogModule.LogModuleServices, "canStop - value found: " + target + ": " + key.GetValue( regValue )?.ToString() );
            }

            if ( key.GetValueKind( regValue ) != RegistryValueKind.DWord )
            {
                Log.Error( LogModule.LogModuleServices, "canStop failed - wrong value type: " + target + ": " + key.GetValueKind( regValue ).ToString() );
                return true;
            }

            //if it has a value, then 1=can stop, other=cannot stop
            return (int)key.GetValue( regValue ) == 1;
        }

        public bool CanStopService( string profileName, string ServiceName )
        {
            bool ret = canStop( profileName, ServiceName );
            Log.Verbose( LogModule.LogModuleServices, "CanStopService " + profileName + @"\" + ServiceName + " = " + ret.ToString() );
            return ret;
        }
    }
}
