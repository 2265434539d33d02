/*
 * Undoes power-plan changes in two steps and stores the active scheme id so it can be restored
 * later. The scheme step switches to the balanced id if one of two custom scheme ids is active. It
 * then deletes both custom schemes and re-imports a power-saver backup from the assembly folder if
 * that file exists. The mode step restores service states from a full backup and deletes that
 * backup file. It then reactivates the id that SaveCurrentPowerPlan stored under "WindowsMode" and
 * clears the "Power Profiles" values.
 */
using System;
using System.IO;
using System.Reflection;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Library;

namespace Dalrotia.SystemSpeedup.Maintenance
{
    public class PowerModesHelper
    {
		#region Methods
		private static void RevertAndRemovePowerSchemes()
		{
			var activeScheme = ApiPowerScheme.PowerSchemeV1GetActive();
			Log.Verbose(LogModule.Maintenance, $"Active scheme: {activeScheme}");

			// Activating the balanced id first means the two deletes below never remove the scheme
			// that is in use.
			if (activeScheme.Equals("{3F46685E-A3E4-4B14-9B24-DB516D256DAF}") ||
				activeScheme.Equals("{5D401D6F-ECB7-4312-B8FC-57DD7840C392}"))
			{
				Log.Verbose(LogModule.Maintenance, "Restoring balanced scheme");
				ApiPowerScheme.PowerSchemeV1SetActive("{381B4222-F694-41F0-9685-FF5BB260DF2E}");
			}

			Log.Verbose(LogModule.Maintenance, "Deleting custom schemes");

			ApiPowerScheme.PowerSchemeV1Delete("{3F46685E-A3E4-4B14-9B24-DB516D256DAF}");
			ApiPowerScheme.PowerSchemeV1Delete("{5D401D6F-ECB7-4312-B8FC-57DD7840C392}");


			// GetDirectoryName can return null; the fallback makes Path.Combine yield a bare file
			// name, which resolves against the current directory.
			var powerSaverBackupFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "PowerSaver_backup.sdf");

			if (File.Exists(powerSaverBackupFile))
			{
				Log.Verbose(LogModule.Maintenance, "Restoring power saver: " + powerSaverBackupFile);
				ApiPowerScheme.PowerSchemeV1Restore(powerSaverBackupFile);
			}
			
		}

		private static void RevertAndRemovePowerModes()
		{
			Log.Verbose(LogModule.Maintenance, "Restoring original profiler settings");
			WinServices.RestoreFile profilerRestore = new WinServices.RestoreFile(new WinServices.ProfileManager(new WinServices.ServiceConfigurator()));
			profilerRestore.RestoreFullBackup();
			// The backup file is deleted only after RestoreFullBackup returns; if it throws, the
			// exception skips the rest of this method and the file stays.
			var profilerFullBackupFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "serviceStates.srp");
			if (File.Exists(profilerFullBackupFile))
			{
				Log.Verbose(LogModule.Maintenance, "Deleting profiler backup file: " + profilerFullBackupFile);
				File.Delete(profilerFullBackupFile);
			}

			var keyPath = Path.Combine(GlobalDefinitions.RegKey, "Power Profiles");
			// The empty-string default is what sends a missing value into the balanced fallback
			// below.
			var activeScheme = RegistryHelper.ReadString(keyPath, "WindowsMode", string.Empty);
			if (!string.IsNullOrEmpty(activeScheme))
			{
				Log.Verbose(LogModule.Maintenance, "Restoring " + activeScheme + " scheme");
				ApiPowerScheme.PowerSchemeV1SetActive(activeScheme);
			}
			else
			{
				Log.Verbose(LogModule.Maintenance, "Restoring balanced mode");
				ApiPowerScheme.PowerSchemeV1SetActive("{381B4222-F694-41F0-9685-FF5BB260DF2E}");
			}

			Log.Verbose(LogModule.Maintenance, "Deleting profiler registry values...");
			// Each value is checked before deletion, so values that were never written are
			// skipped.
			if (RegistryHelper.ValueExists(keyPath, "OptimizerMode"))
			{
				Log.Verbose(LogModule.Maintenance, "Deleting profiler registry values - OptimizerMode");
				RegistryHelper.DeleteValue(keyPath, "OptimizerMode");
			}

			if (RegistryHelper.ValueExists(keyPath, "WindowsMode"))
			{
				Log.Verbose(LogModule.Maintenance, "Deleting profiler registry values - WindowsMode");
				RegistryHelper.DeleteValue(keyPath, "WindowsMode");
			}

			if (RegistryHelper.ValueExists(keyPath, "PowerMode"))
			{
				Log.Verbose(LogModule.Maintenance, "Deleting profiler registry values - PowerMode");
				RegistryHelper.DeleteValue(keyPath, "PowerMode");
			}
		}

		/// <summary>
		/// Schemes are reverted before modes, and an exception in the first step skips the second;
		/// errors are logged and never rethrown.
		/// </summary>
		public static void RevertAndRemoveAll()
		{
			try
			{
				Log.Verbose(LogModule.Maintenance, "Reverting and removing power schemes");
				RevertAndRemovePowerSchemes();
				Log.Verbose(LogModule.Maintenance, "Reverting and removing power modes");
				RevertAndRemovePowerModes();
			}
			catch (Exception exception)
			{
				Log.Error(LogModule.Maintenance, $"Error reverting/removing power modes: {exception.Message}");
			}
		}

		/// <summary>
		/// Overwrites any earlier value; RevertAndRemovePowerModes reads it back and reactivates
		/// it.
		/// </summary>
		public static void SaveCurrentPowerPlan()
		{
			var keyPath = Path.Combine(GlobalDefinitions.RegKey, "Power Profiles");

			RegistryHelper.WriteString(keyPath, "WindowsMode", ApiPowerScheme.PowerSchemeV1GetActive());
		}
		#endregion
	}
}
