using System;
using System.Text;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Core.Common.Library;
using System.Runtime.InteropServices;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    public static class ServiceHelper
    {
        /// <summary>
        /// CharSet.Auto together with LPTStr selects the wide version of the API on current
        /// Windows.
        /// </summary>
        [DllImport( "kernel32.dll", CharSet = CharSet.Auto, SetLastError = true )]
        private static extern int GetShortPathName(
            [MarshalAs( UnmanagedType.LPTStr )]
            string path,
            [MarshalAs( UnmanagedType.LPTStr )]
            System.Text.StringBuilder shortPath,
            int shortPathLength );

        /// <summary>
        /// Determines whether optimization is allowed or not (simulation)
        /// </summary>
        /// <param name="feature">Requested feature</param>
        /// <param name="container">container</param>
        /// <returns>TRUE for allowed</returns>
        public static bool IsOptimizationAllowed( LicenseFeature feature, IUnityContainer container )
        {
            var result = IsFeatureEnabled( feature, container );

            // Resolved even when the feature is disabled; the simulation setting is read only when
            // the feature is enabled.
            var settings = container.Resolve<ISettingsServiceHost>();

            if ( result )
            {
                // also check if we are in simulation mode
                var simuluationMode = settings.GetValue(new SettingsGetArgs()
                {
                    Section = "General",
                    Key = "SimulationMode",
                    Default = "0"
                });
                // Simulation mode "1" blocks optimisation even for a licensed feature; any other
                // value leaves the result unchanged.
                if ( simuluationMode.Value == "1" ) result = false;
            }

            return result;
        }

        /// <summary>
        /// Determines whether a certain feature is activated for this client
        /// </summary>
        /// <param name="feature">Feature to determine</param>
        /// <param name="container">unity container</param>
        /// <returns>true for feature activated</returns>
        public static bool IsFeatureEnabled(LicenseFeature feature, IUnityContainer container)
        {
            return IsFeatureEnabled(feature, container.Resolve<ILicenseServiceHost>());
        }

        /// <summary>
        /// Determines whether a certain feature is activated for this client
        /// </summary>
        /// <param name="feature">Feature to determine</param>
        /// <param name="licenseService">liecense service</param>
        /// <returns>true for feature activated</returns>
        public static bool IsFeatureEnabled(LicenseFeature feature, ILicenseServiceHost licenseService)
        {
            if ( licenseService == null ) 
            {
                return false;
            }

            // Only the Available state counts; any other availability counts as disabled.
            return licenseService.GetFeature(new LicenseFeatureArgs {Feature = feature}).Available == LicenseFeatureAvailable.Available;
        }

        
        /// <summary>
        /// Gets the product type of the licensed software
        /// </summary>
        /// <param name="licenseService">license service</param>
        /// <returns>product type</returns>
        public static LicenseProduct GetProduct(ILicenseServiceHost licenseService)
        {
            if ( licenseService == null ) return  LicenseProduct.Invalid;

            var license = licenseService.GetLicense();
            // A failed licence request is reported as Invalid rather than as the product it names.
            if ( license.Response != EResponse.Success ) return LicenseProduct.Invalid;
            return license.Product;
        }

        /// <summary>
        /// converts a long pathname to its short equivalent
        /// </summary>
        /// <param name="longPath">long pathname</param>
        /// <returns>short pathname</returns>
        public static string GetShortPathName(string longPath)
        {
            // Obtain the length of the short path name (in TCHARs), including the 
            // terminating null character.
            var shortPath = new StringBuilder(longPath.Length + 1);
            // The first call uses a buffer the size of the long path plus the null, which is
            // normally enough because a short path is not longer.
            int charCount = GetShortPathName(longPath, shortPath, shortPath.Capacity);
            // Check if the buffer is too small, insufficient to contain the terminating
            // null character.
            if (charCount > 0 && charCount > shortPath.Capacity)
            {
                // Reallocate.
                shortPath.Capacity = charCount + 1;
                charCount = GetShortPathName(longPath, shortPath, shortPath.Capacity);
            }
            // Getting the short path name has failed, so return the original long path.
            if (charCount == 0) return longPath;

            return shortPath.ToString();
        }

        /// <summary>
        /// Update AME status
        /// </summary>
        /// <param name="container">unity container</param>
        /// <param name="wait">TRUE to wait for update to end</param>
        public static void UpdateAmeStatus(IUnityContainer container, bool wait)
        {
            var telemetryEnabled = container.Resolve<ISettingsServiceHost>().GetValue(new SettingsGetArgs
            {
                Section = "Telemetry",
                Key = "Enabled",
                Default = "1"
            }).Value == "1";

            // When telemetry is off, no status is sent at all; the setting defaults to on.
            if (!telemetryEnabled) return;

            Task task = Common.Library.TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {

                try
                {
                    var licenseService = container.Resolve<ILicenseServiceHost>();
                    var ameHelper = new AmeHelper();
                    // The license serial is read on the worker thread, so a failing licence
                    // service is only logged there.
                    ameHelper.SendOptimizerStatus(container.Resolve<Common.Library.Acp.IAcpClient>(), licenseService.GetLicense().Serial);
                }
                catch (Exception e)
                {
                    Optimizer.Common.Tools.Log.Error(Optimizer.Common.Tools.LogModule.Service, "Failed to update AME status: " + e.Message);
                }
            });
            // Waits at most 10 seconds; after that the send keeps running in the background and
            // the method returns.
            if (wait) task.Wait( 10000 );
        }
        
        /// <summary>
        /// read an integer setting
        /// </summary>
        /// <param name="settings">settings service</param>
        /// <param name="key">section</param>
        /// <param name="value">setting name</param>
        /// <param name="defvalue">can't read then take this</param>
        /// <returns>setting value</returns>
        public static int ReadSetting(ISettingsServiceHost settings, string key, string value, int defvalue)
        {
            if (settings == null)
            {
                Optimizer.Common.Tools.Log.Warning(Optimizer.Common.Tools.LogModule.Service, "NULL settings service, using default value");
                return defvalue;
            }

            try
            {
                // A stored value that is not an integer throws, is caught, and the default is
                // returned.
                return Convert.ToInt32(settings.GetValue(new SettingsGetArgs
                {
                    Section = key,
                    Key = value,
                    Default = defvalue.ToString()

                }).Value);
            }
            catch (Exception)
            {
                Optimizer.Common.Tools.Log.Warning(Optimizer.Common.Tools.LogModule.Service, "Invalid setting, using default value");
            }
            return defvalue;
        }


        /// <summary>
        /// read an integer setting
        /// </summary>
        /// <param name="settings">settings service</param>
        /// <param name="key">section</param>
        /// <param name="value">settingname</param>
        /// <param name="defvalue">can't read then take this</param>
        /// <returns>settingsvalue</returns>
        public static int ReadSetting(ISettingsServiceHost settings, string key, string value, string defvalue)
        {
            // The string default is converted before the call, so a non-numeric default throws
            // here, outside the catch.
            return ReadSetting(settings, key, value, Convert.ToInt32(defvalue));
        }

        /// <summary>
        /// reads a setting as a string value
        /// </summary>
        /// <param name="settings">settings service</param>
        /// <param name="key">section</param>
        /// <param name="value">setting name</param>
        /// <param name="defvalue">can't read then take this</param>
        /// <returns>settingsvalue</returns>
        public static string ReadStrSetting(ISettingsServiceHost settings, string key, string value, string defvalue)
        {
            if (settings == null)
            {
                Optimizer.Common.Tools.Log.Warning(Optimizer.Common.Tools.LogModule.Service, "NULL settings service, using default value");
                return defvalue;
            }

            return settings.GetValue(new SettingsGetArgs
            {
                Section = key,
                Key = value,
                Default = defvalue
            }).Value;
        }

    }
}
