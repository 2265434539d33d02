/*
 * Static helpers shared by the host services: license and settings checks through services
 * resolved from a Unity container, a Win32 short-path conversion, and a background status report.
 * IsOptimizationAllowed combines the license check with the General/SimulationMode setting. The
 * ReadSetting overloads turn settings into integers and fall back to a default. UpdateAmeStatus
 * sends its report on a separate task only when telemetry is enabled, and it can block for a
 * bounded time.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.Acp;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public static class ServiceHelper
    {
        #region DLLs

        /// <summary>
        /// The native call returns the copied length without the terminator on success, returns the
        /// buffer size it needs (including the terminator) when the buffer is too small, and
        /// returns zero on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetShortPathName(string path, StringBuilder shortPath, int shortPathLength);

        #endregion DLLs

        #region Public methods

        public static bool IsOptimizationAllowed(LicenseFeature feature, IUnityContainer container)
        {
            // A licensed feature is still blocked when SimulationMode reads exactly "1"; any other
            // value, including a missing setting that falls back to "0", leaves the license result
            // as it is.
            bool allowed = IsFeatureEnabled(feature, container);
            ISettingsServiceHost settings = container.Resolve<ISettingsServiceHost>();
            if (allowed)
            {
                if (settings.GetValue(new SettingsGetArgs
                {
                    Section = @"General",
                    Key = @"SimulationMode",
                    Default = @"0"
                }).Value == @"1")
                {
                    allowed = false;
                }
            }

            return allowed;
        }

        public static bool IsFeatureEnabled(LicenseFeature feature, IUnityContainer container)
        {
            return IsFeatureEnabled(feature, container.Resolve<ILicenseServiceHost>());
        }

        public static bool IsFeatureEnabled(LicenseFeature feature, ILicenseServiceHost licenseService)
        {
            // A missing license service counts as not licensed instead of throwing.
            if (licenseService == null)
            {
                return false;
            }

            // Only LicenseFeatureAvailable.Available counts as enabled; every other availability
            // state gives false.
            return licenseService.GetFeature(new LicenseFeatureArgs { Feature = feature }).Available == LicenseFeatureAvailable.Available;
        }

        public static LicenseProduct GetProduct(ILicenseServiceHost licenseService)
        {
            if (licenseService == null)
            {
                return LicenseProduct.None;
            }

            LicenseResponse license = licenseService.GetLicense();
            // A failed license lookup is reported as LicenseProduct.None, the same result as
            // having no service.
            if (license.Response != EResponse.Success)
            {
                return LicenseProduct.None;
            }
            return license.Product;
        }

        public static string GetShortPathName(string longPath)
        {
            // The buffer starts with room for the long path plus a terminator, because a short
            // name is normally no longer than the long one.
            StringBuilder shortPath = new StringBuilder(longPath.Length + 1);
            int result = GetShortPathName(longPath, shortPath, shortPath.Capacity);
            // A return larger than the capacity is the size the call needs, so the call is
            // repeated once with a bigger buffer; for example, capacity 20 and a return of 25 give
            // capacity 26 for the retry.
            if (result > 0 && result > shortPath.Capacity)
            {
                shortPath.Capacity = result + 1;
                result = GetShortPathName(longPath, shortPath, shortPath.Capacity);
            }
            if (result == 0)
                return longPath; //something wrong, return the input ...
            return shortPath.ToString();
        }

        public static void UpdateAmeStatus(IUnityContainer container, bool wait)
        {
            // Telemetry defaults to enabled; only a stored value other than "1" skips the report,
            // and then no task is started.
            if (container.Resolve<ISettingsServiceHost>().GetValue(new SettingsGetArgs
            {
                Section = @"Telemetry",
                Key = @"Enabled",
                Default = @"1"
            }).Value == @"1")
            {
                // The task is named after this method, and its whole body sits inside the try, so
                // exceptions are logged rather than surfacing through the task.
                Task task = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    try
                    {
                        ILicenseServiceHost licenseService = container.Resolve<ILicenseServiceHost>();
                        IAcpClient acpClient = container.Resolve<IAcpClient>();
                        AmeHelper ameHelper = new AmeHelper();
                        // The license serial is the key sent along with the application status.
                        string key = licenseService.GetLicense().Serial;
                        ameHelper.SendApplicationStatus(acpClient, key);
                    }
                    catch (Exception e)
                    {
                        Log.Error(LogModule.ACDModule, "Failed to update AME status: " + e.Message);
                        // Silent fail. We don't want AME to break any other functionality. We can handle it retrospectively.
                    }
                }, null);
                if (wait)
                {
                    // This waits at most ten seconds; if the task takes longer, the method returns
                    // while the task keeps running.
                    task.Wait(10 * 1000);
                }
            }
        }

        /// <summary>
        /// Here key and value name the settings section and the settings key. Any failure in the
        /// lookup or the conversion, such as a stored "abc", returns defvalue.
        /// </summary>
        public static int ReadSetting(ISettingsServiceHost settings, string key, string value, int defvalue)
        {
            if (settings == null)
            {
                Log.Warning(LogModule.ACDModule, @"NULL settings service, using default value");
                return defvalue;
            }
            try
            {
                // The default is passed as text, so a missing setting converts back to defvalue.
                return Convert.ToInt32(settings.GetValue(new SettingsGetArgs
                {
                    Section = key,
                    Key = value,
                    Default = defvalue.ToString()
                }).Value);
            }
            catch (Exception)
            {
                Log.Warning(LogModule.ACDModule, @"Invalid setting, using default value");
                return defvalue;
            }
        }

        public static int ReadSetting(ISettingsServiceHost settings, string key, string value, string defvalue)
        {
            // The string default is converted before the lookup, so a non-numeric default throws
            // here and never reaches the catch in the other overload.
            return ReadSetting(settings, key, value, Convert.ToInt32(defvalue));
        }

        public static string ReadStrSetting(ISettingsServiceHost settings, string key, string value, string defvalue)
        {
            // Unlike ReadSetting, this lookup has no try, so errors from the settings service
            // reach the caller.
            if (settings == null)
            {
                Log.Warning(LogModule.ACDModule, @"NULL settings service, using default value");
                return defvalue;
            }
            return settings.GetValue(new SettingsGetArgs
            {
                Section = key,
                Key = value,
                Default = defvalue
            }).Value;
        }
        #endregion Public methods
    }
}
