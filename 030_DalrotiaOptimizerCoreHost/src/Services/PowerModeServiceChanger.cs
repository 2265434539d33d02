/*
 * Switches Windows services to the profile of a power mode and reports progress to a
 * SwitchServicesLogger. The constructor takes a full backup of the current service states through
 * the ProfileManager. ApplyProfile loads the profiles, picks one by power mode and activates it on
 * a background task. RestoreServiceStates either restores that full backup with a fresh
 * ProfileManager or deactivates the current profile. Each activation, restore or deactivation
 * routes its progress events through p_ActivationProgress into Update. Update logs the step and
 * hands the percentage to the logger, whose Read marks the switch Finished once the percentage
 * reaches 100.
 */
extern alias SystemSpeedupCore;
using System;
using SystemSpeedupCore::Dalrotia.SystemSpeedup.Core.Host.Library.WinServices;
using System.Collections.Generic;
using System.Reflection;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;


namespace Dalrotia.Optimizer.Core.Host.Services
{
    /// <summary>
    /// does the switching of services
    /// </summary>
    public class PowerModeServiceChanger : IPowerModeServiceChanger
    {

        private SwitchServicesLogger logger;
        /// <summary>
        /// The shared profile manager; RestoreServiceStates(true) replaces it, so later calls work
        /// against the new instance.
        /// </summary>
        private ProfileManager profiles = new ProfileManager( new ServiceConfigurator() );
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="logger">callback logger</param>
        public PowerModeServiceChanger(SwitchServicesLogger logger)
        {
            this.logger = logger;
            Console.WriteLine("started");

            Optimizer.Common.Tools.Log.Init("Optimizer", "Optimizer", true);

            // The backup is taken once, at construction, before any profile is applied, so a later
            // full restore goes back to the state found at startup.
            RestoreFile.FullBackup(profiles);
        }
        
        /// <summary>
        /// stores a list of the currently active services
        /// </summary>
        public void ExportCurrentServiceList()
        {
            ProfileManager.ExportServicesToFile( profiles.GetWindowsServices().Values, "services." + Environment.MachineName + ".csv");
        }

        /// <summary>
        /// applies the service profile of a power mode
        /// </summary>
        /// <param name="mode">power mode</param>
        /// <param name="permanent">permanent mode</param>
        /// <param name="UILanguage">customers UI language code to call optimizer services details with serviceID</param>
        public void ApplyProfile(PowerMode mode, bool permanent, string UILanguage)
        {
            try
            {
                var profileName = "StandardOptimizedMode";
                // Battery and Turbo have their own profiles; every other mode falls back to
                // StandardOptimizedMode.
                switch ( mode )
                {
                    case PowerMode.Battery:
                        profileName = "BatteryBoostMode";
                        break;    
                    case PowerMode.Turbo:
                        profileName = "TurboBoostMode";
                        break;
                }

                Optimizer.Common.Tools.Log.Info( Optimizer.Common.Tools.LogModule.Service, "apply profile" );
                try
                {
                    // This local shadows the field of the same name; the field is the manager and
                    // this is the loaded profile collection.
                    var profiles = this.profiles.LoadProfiles( new RegistryServiceSettings(), UILanguage );
                    
                    var active = profiles[profileName];
                    active.ActivationProgress += p_ActivationProgress;

                    // Activation runs on a separate task, so this method returns before any
                    // service has changed; progress arrives later through p_ActivationProgress.
                    TaskFactory.Start(MethodBase.GetCurrentMethod().Name,() =>
                    {
                        Optimizer.Common.Tools.Log.Verbose( Optimizer.Common.Tools.LogModule.Service, "Activation thread started" );
                        active.Activate(permanent);
                    }
                    );

                }
                catch(KeyNotFoundException)
                {
                    // A profile name missing from the loaded collection surfaces as
                    // KeyNotFoundException and ends the call without starting anything.
                    Console.WriteLine("profile not found");
                    return;
                }

                catch(Exception e)
                {
                    Console.WriteLine( $"Failed: {e.Message}" );
                    return;
                }
                // Printed once the activation task has been started, not when it has completed.
                Console.WriteLine("success");
            }

            catch(Exception e)
            {
                Optimizer.Common.Tools.Log.Error( Optimizer.Common.Tools.LogModule.Core, $"{e.Message}" );
            }
        }

        /// <summary>
        /// restores the last backup from before the switch
        /// </summary>
        /// <param name="fullRestore">false: just deactivate active profile, true: restore whole backup</param>
        public void RestoreServiceStates(bool fullRestore = false)
        {
            if ( fullRestore )
            {
                // A new ProfileManager is built for the full restore and kept in the field,
                // discarding the previous manager's current profile.
                profiles = new ProfileManager( new ServiceConfigurator() );
                var rf = new RestoreFile(profiles);
                rf.ActivationProgress += p_ActivationProgress;
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name,() =>
                {
                    Optimizer.Common.Tools.Log.Verbose( Optimizer.Common.Tools.LogModule.Service, "Restore thread started" );
                    rf.RestoreFullBackup();
                    Console.WriteLine("success");
                });
                return;
            }

            Optimizer.Common.Tools.Log.Info( Optimizer.Common.Tools.LogModule.Service, "deactivate" );
            // Deactivation reports through the same progress handler as activation, so the logger
            // sees a second run of percentages.
            profiles.CurrentProfile.ActivationProgress += p_ActivationProgress;

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name,() =>
            {Optimizer.Common.Tools.Log.Verbose( Optimizer.Common.Tools.LogModule.Service, "" +
                       "Deactivation thread started" );
                profiles.CurrentProfile.Deactivate();
                Console.WriteLine("success");
            });
        }
        /// <summary>
        /// callback for profile manager
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="percentage">progress in %</param>
        /// <param name="start">purpose of current service activation true: start service, false: stop service</param>
        /// <param name="service">service item which is processed</param>
        void p_ActivationProgress(IProfileBase sender, int percentage, bool start, IServiceBase service)
        {
            // Writes the progress to the console and the log, then passes it to Update, which
            // feeds the logger.
            Console.WriteLine(percentage.ToString());
            Console.WriteLine ("update progress " + percentage);
            Optimizer.Common.Tools.Log.Info( Optimizer.Common.Tools.LogModule.Service, "update progress " + percentage );
            Update(percentage, start, service);
        }
        /// <summary>
        /// log progress
        /// </summary>
        /// <param name="percentage">Progress in %</param>
        /// <param name="starting">purpose of current service activation true: start service, false: stop service</param>
        /// <param name="service">service item which is processed</param>
        public void Update(int percentage, bool starting, IServiceBase service)
        {
            // Service is null for progress steps not tied to one service; the entry then has only
            // percentage and direction, e.g. "Progress.Update: 40 True".
            string logEntry;
            if (service != null)
            {
                logEntry = "Progress.Update: " + service.Name + " " + percentage + " " + starting;

            }
            else
            {
                logEntry = "Progress.Update: " + percentage + " " + starting;
            }

            Optimizer.Common.Tools.Log.Info( Optimizer.Common.Tools.LogModule.Service, logEntry );
            Console.Out.WriteLine(logEntry);

            // The caption only tells starting apart from stopping: starting=true gives "update
            // OptimizingServices % 40", false gives "ProcessingServices".
            var caption = "ProcessingServices";
            if (starting)
            {
                caption = "OptimizingServices";
            }
            logEntry = "update " + caption + " % " + percentage;
            Optimizer.Common.Tools.Log.Info( Optimizer.Common.Tools.LogModule.Service, logEntry );
            Console.Out.WriteLine(logEntry);
            if ( service != null )
            {
                Optimizer.Common.Tools.Log.Info( Optimizer.Common.Tools.LogModule.Service, "service.Name " + service.Name );
            }

            // The logger always receives the percentage, with an empty name when there is no
            // service; a value of 100 or more makes SwitchServicesLogger.Read report Finished.
            if (service != null)
            {
                logger.Add(service.Name, percentage);
            }
            else
            {
                logger.Add("", percentage);
            }
        }
    }
}
