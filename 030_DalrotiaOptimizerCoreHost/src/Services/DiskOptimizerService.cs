/*
 * Manages disk optimizer profiles. It fetches the profile list from the backend once and caches
 * it, applies a chosen profile on a background task and persists its type in settings, and reads
 * the active type back from settings. SetActiveProfile and GetActivationStatus share
 * _setProfileTask: a new apply is refused with Busy while the previous task is unfinished. Every
 * public method logs exceptions and turns them into a Failed response instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;

namespace Dalrotia.Optimizer.Core.Host.Services
{
	public class DiskOptimizerService : HostBaseService, IDiskOptimizerServiceHost
	{
		[Dependency]
		public IDiskOptimizerBackend DiskOptimizerBackend { get; set; }

		/// <summary>
		/// Null until the first successful GetProfiles; after that it is reused and never reloaded.
		/// </summary>
		private Dictionary<DiskOptimizerProfileType, DiskOptimizerProfile> _profiles = null;
		private Task _setProfileTask = null;
		private readonly object _setProfileLock = new object();

		[Dependency]
		public ISettingsServiceHost SettingsService { get; set; }

		private void LoadProfiles()
		{
			// If the backend call throws, _profiles stays null, so the next call tries again.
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
				DiskOptimizerGetProfilesResponse response = new DiskOptimizerGetProfilesResponse();
				response.Response = EResponse.Ok;
				// Profiles are listed in the dictionary's key enumeration order.
				response.Profiles = _profiles.Keys.Select(profileType => _profiles[profileType]).ToList();
				return response;
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.All, "Unknown error getting disk profiles: " + ex.Message);
				return new DiskOptimizerGetProfilesResponse { Response = EResponse.Failed };
			}
		}
		public DefaultResponse SetActiveProfile(DiskOptimizerSetProfileArgs args)
		{
			try
			{
				// The lock makes the busy check and the task start one step, so two concurrent
				// calls cannot both start an apply.
				lock (_setProfileLock)
				{
				if (GetActivationStatus().Response == EResponse.InProgress)
				{
					return new DiskOptimizerGetProfileStateResponse { Response = EResponse.Busy };
				}
				if (args.Profile == null)
				{
					return new DiskOptimizerGetProfileStateResponse { Response = EResponse.Failed };
				}
				_setProfileTask = TaskFactory.Start("DiskOptimierSetActiveProfile", () =>
					{
						try
						{
							Log.Verbose(LogModule.All, "Setting active disk profile: " + args.Profile.Type);
							DiskOptimizerBackend.ApplyProfile(args.Profile);
							// Persisted only after ApplyProfile returns without an exception, so a
							// failed apply leaves the stored active profile unchanged. The type is
							// stored as its integer value, which GetActiveProfile converts back.
							SettingsService.SetValue(new SettingsSetArgs
								{
									Section = "DiskOptimizer",
									Key = "ActiveProfile",
									Value = ((int)args.Profile.Type).ToString()
								});
						}
						catch (Exception ex)
						{
							Log.Error(LogModule.All, "Unknown error applying disk profile: " + ex.Message);
						}
						// Cleared on both success and failure. GetActivationStatus also treats a
						// completed task as Ok, so either way the next apply is allowed.
						_setProfileTask = null;
					});
				}
				return new DiskOptimizerGetProfileStateResponse { Response = EResponse.Ok };
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.All, "Unknown error setting disk profile: " + ex.Message);
				return new DiskOptimizerGetProfilesResponse { Response = EResponse.Failed };
			}
		}

		public DiskOptimizerGetActiveProfileResponse GetActiveProfile()
		{
			try
			{
				// The default from Defaults is used when no value has been stored yet.
				SettingsGetResponse response = SettingsService.GetValue(new SettingsGetArgs
					{
						Section = "DiskOptimizer",
						Key = "ActiveProfile",
						Default = Defaults.DiskOptimizerActiveProfile
					});
				if (response != null && response.Response == EResponse.Ok)
				{
					Log.Verbose(LogModule.All, "Active disk profile: " + response.Value);
					return new DiskOptimizerGetActiveProfileResponse
					{
						Response = EResponse.Ok,
						ProfileType = (DiskOptimizerProfileType)Convert.ToInt32(response.Value)
					};
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.All, "Unknown error getting disk profile: " + ex.Message);
			}
			// Reached on an exception, or when the settings response is null or not Ok.
			return new DiskOptimizerGetActiveProfileResponse { Response = EResponse.Failed, ProfileType = DiskOptimizerProfileType.Invalid };
		}

		public DiskOptimizerGetProfileStateResponse GetSystemState()
		{
			try
			{
				return new DiskOptimizerGetProfileStateResponse
					{
						Response = EResponse.Ok,
						Profile = DiskOptimizerBackend.GetSystemState()
					};
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.All, "Unknown error getting system state: " + ex.Message);
				return new DiskOptimizerGetProfileStateResponse { Response = EResponse.Failed };
			}
		}

		public DefaultResponse GetActivationStatus()
		{
			// Ok when no apply has been started yet or the last one has completed; InProgress only
			// while a task is still running.
			return new DefaultResponse
				{
					Response = _setProfileTask == null || _setProfileTask.IsCompleted ? EResponse.Ok : EResponse.InProgress
				};
		}
	}
}
