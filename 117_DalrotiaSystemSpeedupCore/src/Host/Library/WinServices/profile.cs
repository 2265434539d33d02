/*
 * Builds a profile from its definition string and applies it to the system's services, keeping
 * progress callbacks and restore data in step. Activate first deactivates a different current
 * profile and forwards its progress into the lower half of the range. It then applies each of this
 * profile's services through the shared Windows service map. Finally it compares a snapshot taken
 * before applying with the new state and stores what changed. Settings must be assigned before
 * Activate or CanStopService is called, since both read it.
 */
using Dalrotia.Optimizer.Common.Tools;
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    class Profile : IProfile
    {
        protected IProfileManager profiles;
        public event ActivationProgressHandler ActivationProgress;

        public Dictionary<string, IProfileServiceBase> Services
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            protected set;
        }

        public IServiceSettings Settings 
        { 
            private get; 
            set; 
        }


        /// <summary>
        /// Splits the definition on ";". The first field is the name and every later field is a
        /// service, of which only the text before the first comma is used. Services are keyed
        /// case-insensitively, so a repeated service name makes Add throw.
        /// </summary>
        internal Profile(IProfileManager profiles, string profileString)
        {
            this.profiles = profiles;
            Services = new Dictionary<string, IProfileServiceBase>( StringComparer.InvariantCultureIgnoreCase );
            String[] row = profileString.Split(';');
            Name = row[0];

            for (int i = 1; i < row.Length; i++)
            {
                String[] tmp = row[i].Split(',');
                Services.Add( tmp[0], ProfileService.FromDefinition( tmp[0], this ) as IProfileServiceBase );
            }
        }


        public void Activate( bool permanent )
        {
            Log.Verbose( LogModule.LogModuleServices, "Activate " + this.Name + " permanent: " + permanent.ToString() );

            if ( ActivationProgress != null )
                ActivationProgress( this, 0, true, null );

            // Comparing this profile's name with the active one chooses between switching profiles
            // (delOld) and re-applying the same profile (updateOld); the two flags never both
            // become true.
            var profileToDel = profiles.CurrentProfile;

            //BOTH:if there's a current profile
            bool delOld = false;
            bool updateOld = false;
            if ( profileToDel != null )
            {
                delOld = !Name.Equals( profileToDel.Name, StringComparison.InvariantCultureIgnoreCase );

                //if current profile is different than this one, deactivate the current one
                if ( delOld )
                {
                    Log.Info( LogModule.LogModuleServices, "deactivate current profile " + profileToDel.Name + " -> " + Name );
                    // The handler is attached only for this call, so the old profile's progress is
                    // relayed, halved, through this profile's event.
                    profileToDel.ActivationProgress += old_ActivationProgress;
                    profileToDel.Deactivate();
                    profileToDel.ActivationProgress -= old_ActivationProgress;
                }

                updateOld = Name.Equals( profileToDel.Name, StringComparison.InvariantCultureIgnoreCase );
                if ( updateOld )
                {
                    Log.Info( LogModule.LogModuleServices, "updating current profile: " + this.Name );
                }
            }

            var oldState = profiles.GetWindowsServicesSnapshot();
            var winServices = profiles.GetWindowsServices();

            {
                int serviceCounter = 0;
                foreach ( IProfileService service in this.Services.Values )
                {
                    try
                    {
                        // handle ignored service configurations, but only if we activate the 
                        // same profile as we have active
                        if ( updateOld && !Settings.CanStopService( this.Name, service.Name ) )
                        {
                            // get original service state from active profile restore file!
                            IServiceBase origState = profileToDel.GetPreviousServiceState( service.Name );
                            (service as ProfileService).Status = origState.Status;
                            (service as ProfileService).StartType = origState.StartType;
                        }
                        // A service missing from the system map throws here; the catch below
                        // absorbs it, so that service is neither counted nor reported and the loop
                        // continues.
                        winServices[service.Name].Apply( this.Services, permanent );
                        serviceCounter++;

                        if ( ActivationProgress != null )
                        {
                            // Example: the 2nd of 4 services gives (int)(99.9*2/4) = 49. When an
                            // old profile was deactivated first this becomes 50 + 24 = 74, so the
                            // two phases share the range and 100 is sent only at the end.
                            int percentage = (int)( 99.9 * serviceCounter / this.Services.Count );
                            if ( delOld ) //gets called twice, so only half percentage here!
                                percentage = 50 + (int)( percentage * 0.5);
                            ActivationProgress( this, percentage, true, service );
                        }
                    }
                    catch ( Exception ex )
                    {
                    }
                }
            } //serviceCounter context

            List<IServiceBase> changes = new List<IServiceBase>();
            // Each diff's old state becomes a restore entry; re-activating the same profile merges
            // these into its existing restore data instead of saving them fresh.
            foreach ( var svcDiff in profiles.GetDifference( oldState, permanent ).Values )
            {
                changes.Add( svcDiff.GetOldState() );
            }
            if ( updateOld )
                RestoreFile.MergeChanges( this, changes, permanent );
            else
                RestoreFile.SaveChanges( this, changes, permanent );

            if ( ActivationProgress != null )
                ActivationProgress( this, 100, true, null );
        }


        /// <summary>
        /// Relays the old profile's deactivation progress at half scale, so 60 becomes 30.
        /// </summary>
        private void old_ActivationProgress(IProfileBase sender, int percentage, bool start, IServiceBase service )
        {
            Log.Info( LogModule.LogModuleServices, "current profile cb: " + percentage.ToString() );
            if ( percentage == 0 ) percentage = 1;
            if ( ActivationProgress != null )
                ActivationProgress( this, (int)( percentage * 0.5 ), start, service );
        }


        public bool CanStopService( string ServiceName )
        {
            return Settings.CanStopService( this.Name, ServiceName );
        }
    }
}
