/*
 * Switches the machine's Windows service profile for a chosen power mode, adjusts display
 * brightness through WMI along the way, and reports activation progress to a shared
 * SwitchServicesLogger. ApplyProfile maps the mode to a profile name, changes brightness, reloads
 * the profiles and hands activation to TaskFactory.Start. RestoreServiceStates reverts brightness,
 * then either restores the full backup with a freshly built ProfileManager or deactivates the
 * current profile. Both paths subscribe p_ActivationProgress, which forwards each step to Update,
 * and Update writes console and log lines and appends an entry to the logger. The brightness
 * methods keep the pre-switch brightness in the injected Settings and share the static WMI
 * objects, which SetWmiBrightnessInstances refreshes before each use.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Library.WinServices;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Management;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class PowerModeServiceChanger : IPowerModeServiceChanger
    {
        /// <summary>
        /// Static, so it is shared by every instance: the WmiMonitorBrightnessMethods object that
        /// SetBrightness invokes WmiSetBrightness on, re-created on each brightness call.
        /// </summary>
        static ManagementObject _brightnessInstance;

        /// <summary>
        /// The first WmiMonitorBrightness object the query returned; CurrentBrightness is read from
        /// it and its InstanceName addresses the methods object.
        /// </summary>
        static ManagementBaseObject _brightnessClass;

        /// <summary>
        /// Replaced by RestoreServiceStates on a full restore, so later calls work on the reloaded
        /// manager.
        /// </summary>
        private ProfileManager profiles = new ProfileManager(new ServiceConfigurator());

        /// <summary>
        /// Receives one entry per progress report from Update.
        /// </summary>
        private SwitchServicesLogger logger;

        /// <summary>
        /// Filled by Unity property injection after construction, so it is not set while the
        /// constructor runs; the brightness methods use its "Power Profiles" section.
        /// </summary>
        [Dependency]
        public ISettingsServiceHost Settings { get; set; }

        /// <summary>
        /// Each construction also writes a full backup of the current service states through the
        /// profiles field, which is what a later full restore reads back.
        /// </summary>
        public PowerModeServiceChanger(SwitchServicesLogger logger)
        {
            this.logger = logger;
            Console.WriteLine("started");
            Log.Init("Speedup", "SystemSpeedup", "");

            // generate backup
            RestoreFile.FullBackup(profiles);
        }

        public void ExportCurrentServiceList()
        {
            // The file name carries the machine name, e.g. a machine called PC1 gives
            // "services.PC1.csv".
            ProfileManager.ExportServicesToFile(profiles.GetWindowsServices().Values, "services." + Environment.MachineName + ".csv");
        }

        public void ApplyProfile(PowerMode mode, bool permanent, string UILanguage)
        {
            try
            {
                // Balanced and any other unlisted mode keep the standard profile and leave
                // brightness alone; BatteryBoost saves and lowers brightness, MaxPerformance puts
                // the saved value back.
                string strProfile = "StandardOptimizedMode";
                switch (mode)
                {
                    case PowerMode.Balanced:
                        break;
                    case PowerMode.BatteryBoost:
                        strProfile = "BatteryBoostMode";
                        SetBrightnessForPowerSaver();
                        break;
                    case PowerMode.MaxPerformance:
                        strProfile = "TurboBoostMode";
                        RevertBrightness();
                        break;
                    default:
                        break;
                }

                Log.Info(LogModule.Host_Database, "apply profile");
                try
                {
                    // Profiles are loaded anew on every call; a profile name that is not there
                    // raises KeyNotFoundException, which the catch below turns into "profile not
                    // found" without activating anything.
                    var loadedProfiles = profiles.LoadProfiles(new RegistryServiceSettings(), UILanguage);
                    var transientProfile = loadedProfiles[strProfile];
                    // The handler is attached before activation starts so the first progress step
                    // already reaches the logger.
                    transientProfile.ActivationProgress += p_ActivationProgress;

                    // GetCurrentMethod is evaluated here, outside the lambda, so the name passed
                    // is "ApplyProfile".
                    TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
                        {
                            Log.Verbose(LogModule.Host_Database, "Activation thread started");
                            transientProfile.Activate(permanent);
                        });
                }
                catch (KeyNotFoundException)
                {
                    Console.WriteLine("profile not found");
                    return;
                }
                catch (Exception x)
                {
                    Console.WriteLine("Failed: " + x.Message);
                    return;
                }

                Console.WriteLine("success");
            }
            catch (Exception x)
            {
                // Only errors outside the inner try end up here; brightness failures are already
                // swallowed inside their own methods.
                Log.Error(LogModule.Host_Library, x.Message);
            }
        }

        public void RestoreServiceStates(bool fullRestore = false)
        {
            // Brightness is put back on every restore, full or not, before any service work
            // begins.
            RevertBrightness();

            if (fullRestore)
            {
                // reload database to ensure all modifications (such as user settings) are taken
                profiles = new ProfileManager(new ServiceConfigurator());
                // The restore reports through the same handler as activation, so the logger sees
                // its progress as well.
                RestoreFile rf = new RestoreFile(profiles);
                rf.ActivationProgress += p_ActivationProgress;
                TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
                    {
                        Log.Verbose(LogModule.Host_Database, "Restore thread started");
                        rf.RestoreFullBackup();
                        Console.WriteLine("success");
                    });

                // A full restore does not also deactivate the current profile.
                return;
            }
            Log.Info(LogModule.Host_Database, "deactivate");

            // deactivate underlying profile if it has already been transient
            profiles.CurrentProfile.ActivationProgress += p_ActivationProgress;
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
                {
                    Log.Verbose(LogModule.Host_Database, "Deactivation thread started");
                    // The lambda reads the profiles field when it runs, not when it is created.
                    profiles.CurrentProfile.Deactivate();
                    Console.WriteLine("success");
                });
        }

        /// <summary>
        /// Bridges the profile's ActivationProgress event to Update; the sender is ignored and the
        /// percentage is printed twice and logged before forwarding.
        /// </summary>
        void p_ActivationProgress(IProfileBase sender, int percentage, bool start, IServiceBase service)
        {
            Console.WriteLine(percentage.ToString());
            System.Console.WriteLine("update progress " + percentage.ToString());
            Log.Info(LogModule.Host_Database, "update progress " + percentage.ToString());
            Update(percentage, start, service);
        }

        #region IProgress Members

        /// <summary>
        /// For service "Spooler", 40 and starting true it writes "Progress.Update: Spooler 40 True"
        /// and "update OptimizingServices % 40"; with starting false the second line reads
        /// "ProcessingServices". The logger gets the service name, or an empty string when there is
        /// none, and its percentage becomes this value, so 100 or more makes its next Read report
        /// completion.
        /// </summary>
        public void Update(int percentage, bool starting, IServiceBase service)
        {
            string output = null;
            if (service != null)
            {
                output = "Progress.Update: " + service.Name + " " + percentage + " " + starting.ToString();
            }
            else
            {
                output = "Progress.Update: " + percentage + " " + starting.ToString();
            }

            Log.Info(LogModule.Host_Database, output);
            Console.Out.WriteLine(output);

            string txt = "ProcessingServices";
            if (starting)
            {
                txt = "OptimizingServices";
            }

            output = "update " + txt + " % " + percentage;
            Log.Info(LogModule.Host_Database, output);
            Console.Out.WriteLine(output);

            if (service != null)
            {
                Log.Info(LogModule.Host_Database, "service.Name " + service.Name);
            }

            if (service != null)
            {
                logger.Add(service.Name, percentage);
            }
            else
            {
                logger.Add("", percentage);
            }
        }

        /// <summary>
        /// The current brightness is stored as OldDisplayBrightness before the enabled check, so
        /// RevertBrightness has a value even when the target brightness is switched off. An unset
        /// target falls back to "30". Any exception is logged and swallowed, and ApplyProfile
        /// carries on with the service switch.
        /// </summary>
        private void SetBrightnessForPowerSaver()
        {
            try
            {
                SetWmiBrightnessInstances();

                var brightness = _brightnessClass.GetPropertyValue("CurrentBrightness")?.ToString();
                Settings.SetValue(new SettingsSetArgs() { Section = "Power Profiles", Key = "OldDisplayBrightness", Value = brightness });

                var settingResponse = Settings.GetValue(new SettingsGetArgs()
                    { Section = "Power Profiles", Key = "TargetDisplayBrightnessEnabled", Default = "1" });

                // When the target brightness is disabled (i.e. should not be changed), then do not change it.
                if (settingResponse?.Value == "0")
                {
                    return;
                }

                settingResponse = Settings.GetValue(new SettingsGetArgs()
                    { Section = "Power Profiles", Key = "TargetDisplayBrightness", Default = "30" });

                Log.Info(LogModule.Host_Database, "Setting brightness for power saver mode.");
                SetBrightness(settingResponse?.Value);
            }
            catch
            {
                Log.Info(LogModule.Host_Database, "Couldn't set brightness for power saver mode.");
            }
        }

        /// <summary>
        /// "-1" is the marker for "nothing saved"; any other stored value is applied. The stored
        /// value is not cleared here, so later reverts apply it again.
        /// </summary>
        private void RevertBrightness()
        {
            try
            {
                SetWmiBrightnessInstances();

                var settingResponse = Settings.GetValue(new SettingsGetArgs()
                    { Section = "Power Profiles", Key = "OldDisplayBrightness", Default = "-1" });

                if (settingResponse?.Value != "-1")
                {
                    Log.Info(LogModule.Host_Database, "Resetting brightness for power saver mode.");
                    SetBrightness(settingResponse?.Value);
                }
            }
            catch
            {
                Log.Info(LogModule.Host_Database, "Couldn't reset brightness for power saver mode.");
            }
        }

        /// <summary>
        /// Queries root\WMI and uses only the first monitor returned. For an InstanceName X the
        /// methods object path is "WmiMonitorBrightnessMethods.InstanceName='X'". Exceptions
        /// propagate to the caller's catch.
        /// </summary>
        private void SetWmiBrightnessInstances()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM WmiMonitorBrightness");
            ManagementObjectCollection.ManagementObjectEnumerator enumerator = searcher.Get().GetEnumerator();
            enumerator.MoveNext();
            _brightnessClass = enumerator.Current;
            string instName = (string)_brightnessClass["InstanceName"];
            _brightnessInstance = new ManagementObject("root\\WMI", "WmiMonitorBrightnessMethods.InstanceName='" + instName + "'", null);
        }

        /// <summary>
        /// A null string converts to 0, and text that is not a number throws FormatException, which
        /// the callers catch. Values are clamped, so "150" becomes 100 and "-5" becomes 0.
        /// </summary>
        private void SetBrightness(string brightness)
        {
            // Make sure brightness value is a valid percentage between 0 and 100.
            int b = Convert.ToInt32(brightness).Clamp(0, 100);

            var methodParameters = _brightnessInstance.GetMethodParameters("WmiSetBrightness");
            methodParameters["Brightness"] = b;
            // A timeout of 0 is passed with the brightness to WmiSetBrightness.
            methodParameters["Timeout"] = 0;

            _brightnessInstance.InvokeMethod("WmiSetBrightness", methodParameters, null);
        }
        #endregion
    }
}
