/*
 * Serves disk optimizer profiles. The profile set is loaded from the backend once and cached. A
 * chosen profile is applied on a background task, and its type is then stored in settings under
 * DiskOptimizer/ActiveProfile. The service also reads that stored type back, reports the current
 * system state, and tells whether an apply is still running. _setProfileTask is shared between
 * SetActiveProfile and GetActivationStatus. A caller starts an apply and then polls
 * GetActivationStatus until it stops reporting Ongoing.
 */
using System;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class DiskOptimizerService : HostBaseService, IDiskOptimizerServiceHost
    {
        #region Dependencies

        [Dependency]
        public IDiskOptimizerBackend DiskOptimizerBackend { get; set; }

        [Dependency]
        public ISettingsServiceHost SettingsService { get; set; }

        #endregion

        #region member variables

        /// <summary>
        /// Cache of the backend's profiles. It stays null until the first successful load and is
        /// not reloaded afterwards.
        /// </summary>
        private Dictionary<DiskOptimizerProfileType, DiskOptimizerProfile> _profiles;

        /// <summary>
        /// The _set profile task
        /// </summary>
        private Task _setProfileTask;

        private readonly object _setProfileLock = new object();

        #endregion

        /// <summary>
        /// If the backend throws, _profiles stays null and the next call tries again. A null result
        /// from the backend is retried the same way.
        /// </summary>
        private void LoadProfiles()
        {
            if(_profiles != null)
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

                // Returns the dictionary's values in the order its keys are enumerated.
                return new DiskOptimizerGetProfilesResponse
                {
                    Response = EResponse.Success,
                    Profiles = _profiles.Keys
                                        .Select(profileType => _profiles[profileType])
                                        .ToList()
                };
            }
            catch (Exception e)
            {
                Log.Error(LogModule.All, "Unknown error getting disk profiles: " + e.Message);
                return new DiskOptimizerGetProfilesResponse
                {
                    Response = EResponse.Failed
                };
            }
        }

        /// <summary>
        /// Success means the apply was started, not that it finished. Errors thrown by the apply
        /// itself are only logged inside the task.
        /// </summary>
        public DefaultResponse SetActiveProfile(DiskOptimizerSetProfileArgs args)
        {
            try
            {
                lock (_setProfileLock)
                {
                    // An unfinished _setProfileTask means an apply is still running; a second
                    // apply is refused with Busy. The check and the start are made under one lock.
                    if (GetActivationStatus().Response == EResponse.Ongoing)
                    {
                        return new DiskOptimizerGetProfileStateResponse { Response = EResponse.Busy };
                    }
                    // A null profile is refused before any task is started.
                    if (args.Profile == null)
                    {
                        return new DiskOptimizerGetProfileStateResponse { Response = EResponse.Failed };
                    }

                    // Set the profile
                    _setProfileTask = TaskFactory.Start("DiskOptimierSetActiveProfile", () =>
                    {
                        try
                        {
                            Log.Verbose(LogModule.All, "Setting active disk profile: " + args.Profile.Type);
                            DiskOptimizerBackend.ApplyProfile(args.Profile);

                            // The type is stored as its integer value in text, for example "2" for
                            // an enum member whose value is 2. GetActiveProfile reads it back with
                            // Convert.ToInt32.
                            SettingsService.SetValue(new SettingsSetArgs
                            {
                                Section = "DiskOptimizer",
                                Key = "ActiveProfile",
                                Value = ((int)args.Profile.Type).ToString()
                            });
                        }
                        catch (Exception e)
                        {
                            Log.Error(LogModule.All, "Unknown error applying disk profile: " + e.Message);
                        }

                        // The setting is written only if ApplyProfile did not throw. Clearing the
                        // field, or the task being completed, lets GetActivationStatus report
                        // Success again.
                        _setProfileTask = null;
                    });
                }

                return new DiskOptimizerGetProfileStateResponse { Response = EResponse.Success };
            }
            catch (Exception e)
            {
                Log.Error(LogModule.All, "Unknown error setting disk profile: " + e.Message);
                return new DiskOptimizerGetProfilesResponse
                {
                    Response = EResponse.Failed
                };
            }
        }

        /// <summary>
        /// When the key is missing, the settings default applies. A stored value that cannot be
        /// converted to an integer throws, and that exception ends in the Failed fallback below.
        /// </summary>
        public DiskOptimizerGetActiveProfileResponse GetActiveProfile()
        {
            try
            {
                var result = SettingsService.GetValue(new SettingsGetArgs
                {
                    Section = "DiskOptimizer",
                    Key = "ActiveProfile",
                    Default = Defaults.DiskOptimizerActiveProfile
                });

                if (result != null && result.Response == EResponse.Success)
                {
                    Log.Verbose(LogModule.All, "Active disk profile: " + result.Value);
                    return new DiskOptimizerGetActiveProfileResponse
                    {
                        Response = EResponse.Success,
                        ProfileType = (DiskOptimizerProfileType)Convert.ToInt32(result.Value)
                    };
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.All, "Unknown error getting disk profile: " + e.Message);
            }

            // Also reached when the settings call returns null or a non-Success response; the
            // profile type then falls back to UserDefined.
            return new DiskOptimizerGetActiveProfileResponse
            {
                Response = EResponse.Failed,
                ProfileType = DiskOptimizerProfileType.UserDefined
            };
        }

        public DiskOptimizerGetProfileStateResponse GetSystemState()
        {
            try
            {
                return new DiskOptimizerGetProfileStateResponse
                {
                    Response = EResponse.Success,
                    Profile = DiskOptimizerBackend.GetSystemState()
                };
            }
            catch (Exception e)
            {
                Log.Error(LogModule.All, "Unknown error getting system state: " + e.Message);
                return new DiskOptimizerGetProfileStateResponse
                {
                    Response = EResponse.Failed
                };
            }
        }

        /// <summary>
        /// Ongoing only while an apply task exists and has not completed. Before any apply has been
        /// started, the result is Success.
        /// </summary>
        public DefaultResponse GetActivationStatus()
        {
            return new DefaultResponse
            {
                Response = _setProfileTask == null || _setProfileTask.IsCompleted ? EResponse.Success : EResponse.Ongoing
            };
        }
    }
}
