/*
 * Represents a named profile whose services are applied to Windows services on activation, keeping
 * the earlier states so they can be restored. The constructor parses a string of the form
 * name;service;service, the shape BoostProfileDefinitionParser returns, into a case-insensitive
 * service map. Activate first deactivates a current profile that has a different name. It then
 * applies each service, compares a snapshot taken beforehand with the new state, and passes the
 * old states to RestoreFile. Progress goes out through ActivationProgress, and the old profile's
 * deactivation fills the first half.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    using System;
    using System.Collections.Generic;
    using System.ServiceProcess;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;

    class Profile : IProfile
    {
        public event ActivationProgressHandler ActivationProgress;
        public Dictionary<string, IProfileServiceBase> Services { get; private set; }
        public string Name { get; protected set; }
        /// <summary>
        /// Write-only from outside. It must be set before Activate re-applies the current profile
        /// or CanStopService is called, because both read it.
        /// </summary>
        public IServiceSettings Settings { private get; set; }

        protected IProfileManager profiles;

        public void Activate(bool permanent)
        {

            Log.Verbose(LogModule.ProfileLog, "Activate " + Name + " permanent: " + permanent.ToString());

            if (ActivationProgress != null)
            {
                ActivationProgress(this, 0, true, null);
            }

            IActiveProfile current = profiles.CurrentProfile;

            bool skipCurrentDeactivation = false;
            bool profilesAreTheSame = false;
            if (current != null)
            {
                // True when a current profile exists under a different name (compared
                // case-insensitively). That profile is deactivated first, and this activation's
                // progress is then scaled into 50 to 100.
                skipCurrentDeactivation = !this.Name.Equals(current.Name, StringComparison.InvariantCultureIgnoreCase);
                if (skipCurrentDeactivation)
                {
                    Log.Info(LogModule.ProfileLog, "deactivate current profile " + current.Name + " -> " + this.Name, false);
                    // The handler is attached only for the Deactivate call, so the old profile's
                    // progress is forwarded as this profile's progress; it is then detached.
                    current.ActivationProgress += old_ActivationProgress;
                    current.Deactivate();
                    current.ActivationProgress -= old_ActivationProgress;
                }

                // True when the profile that is already current is activated again. No
                // deactivation happens, and the restore data is merged instead of replaced.
                profilesAreTheSame = this.Name.Equals(current.Name, StringComparison.InvariantCultureIgnoreCase);
                if (profilesAreTheSame)
                {
                    Log.Info(LogModule.ProfileLog, "updating current profile: " + this.Name, false);
                }
            }


            // The snapshot is taken before any service is applied so that GetDifference can later
            // compare against it.
            Dictionary<string, IServiceBase> oldstateList = profiles.GetWindowsServicesSnapshot();
            Dictionary<string, IWinService> winServices = profiles.GetWindowsServices();

            int devCount = 0;
            int activationPercentage;
            foreach (IProfileService profileService in this.Services.Values)
            {
                try
                {
                    // For services the settings don't allow to be stopped, the state the current
                    // profile recorded is copied back into this profile's service before it is
                    // applied. current is non-null here because profilesAreTheSame is only set
                    // when it is.
                    if (profilesAreTheSame && !Settings.CanStopService(this.Name, profileService.Name))
                    {
                        IServiceBase state = current.GetPreviousServiceState(profileService.Name);
                        ((ProfileService)profileService).Status = state.Status;
                        ((ProfileService)profileService).StartType = state.StartType;
                    }
                    winServices[profileService.Name].Apply(this.Services, permanent);
                    devCount++;
                    if (ActivationProgress != null)
                    {
                        // Example with 4 services: after the 2nd, 99.9*2/4 = 49.95 gives 49, and
                        // after a profile switch that becomes 50 + 24 = 74. The last service gives
                        // 99, and 100 is sent only after the restore data is written.
                        activationPercentage = (int)(99.9 * devCount / this.Services.Count);
                        if (skipCurrentDeactivation)
                        {
                            activationPercentage = 50 + (int)(activationPercentage * 0.5);
                        }

                        ActivationProgress(this, activationPercentage, true, profileService);
                    }
                }
                catch (Exception)
                {
                }
            }

            List<IServiceBase> diffList = new List<IServiceBase>();

            // Only services whose state changed since the snapshot come back, and their
            // pre-activation states are what is saved for restoring.
            Dictionary<string, IServiceDiff> difflist = profiles.GetDifference(oldstateList, permanent);
            foreach (IServiceDiff diff in difflist.Values)
            {
                diffList.Add(diff.GetOldState());
            }

            if (profilesAreTheSame)
            {

                RestoreFile.MergeChanges(this, diffList, permanent);
            }
            else
            {
                RestoreFile.SaveChanges(this, diffList, permanent);
            }

            if (ActivationProgress != null)
            {
                ActivationProgress(this, 100, true, null);
            }
        }

        /// <summary>
        /// Forwards the old profile's deactivation progress at half its value, so its 100 arrives
        /// as 50.
        /// </summary>
        private void old_ActivationProgress(IProfileBase sender, int percentage, bool start, IServiceBase service)
        {
            Log.Info(LogModule.ProfileLog, "current profile cb: " + percentage, false);
            if (percentage == 0)
            {
                percentage = 1;
            }
            if (ActivationProgress != null)
            {
                ActivationProgress(this, (int)(percentage * 0.5), start, service);
            }
        }

        /// <summary>
        /// Each ';' field up to its first comma becomes a service name. Example: "Fast;svcA;svcB,x"
        /// gives Name "Fast" and keys svcA and svcB. A name that repeats, in any casing, makes
        /// Dictionary.Add throw.
        /// </summary>
        internal Profile(IProfileManager profiles, String profileString)
        {
            this.profiles = profiles;
            this.Services = new Dictionary<string, IProfileServiceBase>(StringComparer.InvariantCultureIgnoreCase);
            String[] split = profileString.Split(';');
            Name = split[0];
            for (int i = 1; i < split.Length; i++)
            {
                String[] split2 = split[i].Split(',');
                Services.Add(split2[0], ProfileService.FromDefinition(split2[0], this));
            }
        }

        public bool CanStopService(string ServiceName)
        {
            return Settings.CanStopService(Name, ServiceName);
        }
    }
}
