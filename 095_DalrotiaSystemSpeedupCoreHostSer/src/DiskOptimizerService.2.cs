/*
 * Manages disk optimization profiles. It loads them once from the backend and caches them, applies
 * a chosen profile on a background task, and stores the profile's type as an integer string under
 * DiskOptimizer/ActiveProfile. It reads that stored type back and reports the current system
 * state. SetActiveProfile is refused with Limited when GetActivationStatus reports Limited. Every
 * public method turns exceptions into a logged message and a Failed response instead of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class DiskOptimizerService : HostBaseService
    {
        #region Imports directly, set in HostUnityConfig

        public IDiskOptimizerBackend DiskOptimizerBackend { get; set; }
        public ISettingsServiceHost SettingsService { get; set; }
        #endregion

        /// <summary>
        /// Fills the _profiles cache on the first call and returns straight away afterwards; if the
        /// backend throws or returns null, the cache stays null and the next call tries again.
        /// </summary>
        private void LoadProfiles()
        {
            if (_profiles != null)
            {
                return;
            }
            Log.Verbose(LogModule.All, "Loading disk profiles");
            _profiles = DiskOptimizerBackend.GetProfiles();
        }

        public DiskOptimizerGetProfilesResponse GetProfiles()
        {
            try
            {
                LoadProfiles();
                // Looking up each key yields every cached profile, in the dictionary's key
                // enumeration order.
                return new DiskOptimizerGetProfilesResponse()
                {
                    Response = EResponse.Completed,
                    Profiles = _profiles.Keys.Select(profileType => _profiles[profileType]).ToList()
                };
            }
            catch (Exception e)
            {
                Log.Error(LogModule.All, "Unknown error getting disk profiles: " + e.Message);
            }

            return new DiskOptimizerGetProfilesResponse
            {
                Response = EResponse.Failed
            };

        }

        public DefaultResponse SetActiveProfile(DiskOptimizerSetProfileArgs args)
        {
            try
            {
                // The activation check comes first, so a limited caller gets Limited even when
                // Profile is null.
                if (GetActivationStatus().Response == EResponse.Limited)
                {
                    return new DiskOptimizerGetProfileStateResponse()
                    {
                        Response = EResponse.Limited
                    };
                }

                if (args.Profile == null)
                {
                    return new DiskOptimizerGetProfileStateResponse()
                    {
                        Response = EResponse.Failed
                    };
                }
                // The method reports Completed as soon as the task is started; whether applying
                // succeeds is only logged, never returned to this caller.
                _setProfileTask = TaskFactory.Start("DiskOptimierSetActiveProfile",
                    delegate
                    {
                        try
                        {

                            Log.Verbose(LogModule.All, "Setting active disk profile: " + args.Profile.Type);
                            DiskOptimizerBackend.ApplyProfile(args.Profile);
                            // Runs only if ApplyProfile did not throw, so a failed apply leaves
                            // the stored active profile unchanged; an enum value of 2, for
                            // example, is stored as "2".
                            SettingsService.SetValue(new SettingsSetArgs() { Section = "DiskOptimizer", Key = "ActiveProfile", Value = ((int)args.Profile.Type).ToString() });
                        }
                        catch (Exception e)
                        {
                            Log.Error(LogModule.All, "Unknown error applying disk profile: " + e.Message);
                        }
                        // Cleared whether applying succeeded or failed.
                        _setProfileTask = null;
                    });

                return new DiskOptimizerGetProfileStateResponse()
                {
                    Response = EResponse.Completed
                };

            }
            catch (Exception e)
            {
                Log.Error(LogModule.All, "Unknown error setting disk profile: " + e.Message);
            }

            return new DiskOptimizerGetProfilesResponse
            {
                Response = EResponse.Failed
            };
        }

        public DiskOptimizerGetActiveProfileResponse GetActiveProfile()
        {
            try
            {
                // Default supplies the value when nothing has been stored yet.
                var activeProfile = SettingsService.GetValue(new SettingsGetArgs()
                {
                    Section = "DiskOptimizer",
                    Key = "ActiveProfile",
                    Default = Defaults.DiskOptimizerActiveProfile
                });
                if (activeProfile != null && activeProfile.Response == EResponse.Completed)
                {
                    Log.Verbose(LogModule.All, "Active disk profile: " + activeProfile.Value);
                    return new DiskOptimizerGetActiveProfileResponse()
                    {
                        Response = EResponse.Completed,
                        ProfileType = (DiskOptimizerProfileType)Convert.ToInt32(activeProfile.Value)
                    };
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.All, "Unknown error getting disk profile: " + e.Message);
            }
            // Every failure path reports ProfileType Default, so callers always get a usable type.
            return new DiskOptimizerGetActiveProfileResponse
            {
                Response = EResponse.Failed,
                ProfileType = DiskOptimizerProfileType.Default
            };
        }

        public DiskOptimizerGetProfileStateResponse GetSystemState()
        {
            try
            {
                // Backend exceptions are logged below and answered with Failed.
                return new DiskOptimizerGetProfileStateResponse()
                {
                    Response = EResponse.Completed,
                    Profile = DiskOptimizerBackend.GetSystemState()
                };
            }
            catch (Exception e)
            {
                Log.Error(LogModule.All, "Unknown error getting system state: " + e.Message);
            }

            return new DiskOptimizerGetProfileStateResponse()
            {
                Response = EResponse.Failed
            };
        }
    }
}
