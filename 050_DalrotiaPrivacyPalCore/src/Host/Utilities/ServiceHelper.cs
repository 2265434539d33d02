/*
 * Static helpers for host code. It converts a long Windows path to its short form through the
 * kernel32 API. It sends an app status with the license serial in the background when telemetry is
 * enabled. It also reads integer or string settings from the settings service and falls back to a
 * given default. The integer reader returns the default on a null service, on any failure from
 * GetValue, or on a value that cannot be parsed.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.CommonUtils.Launcher;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.Utilities
{
	public static class ServiceHelper
	{
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetShortPathName(string path, System.Text.StringBuilder shortPath, int shortPathLength);

        /// <summary>
        /// The first call uses a buffer one character longer than the input. If the API reports a
        /// larger size, the buffer grows and the call repeats. A zero result, meaning failure,
        /// returns the original long path unchanged.
        /// </summary>
        public static string GetShortPathName(string longPath)
        {
            var shortPath = new System.Text.StringBuilder(longPath.Length + 1);

            // find out how many characters are needed.
            int length = GetShortPathName(longPath, shortPath, shortPath.Capacity); 
            if (length > 0 && length > shortPath.Capacity)
            {
                // now we know how many chars are needed. reinitialize.
                shortPath.Capacity = length+1; 
                length = GetShortPathName(longPath, shortPath, shortPath.Capacity);
            }
            if (length == 0)
                return longPath;
            else
                return shortPath.ToString();
        }


		public static void UpdateAmeStatus(ISimpleNamedPipeClient pipe, IUnityContainer container, bool wait)
		{
			var settings = container.Resolve<ISettingsServiceHost>();
			var s = settings.GetValue(new SettingsGetArgs()
			{
				Section = "Telemetry",
				Key = "Enabled",
				Default = "1"
			});

            // Only the exact string "1" enables sending. A missing setting takes the default "1".
            if (s.Value != "1")
                return;
            
			// The license service is resolved inside the task, so resolve or send failures are
			// logged there and never reach the caller.
			var t = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
				{
					try
					{
						var _license = container.Resolve<ILicenseServiceHost>();
						var ame = new AmeClient(pipe);
						
						ame.SendAppStatus(_license.GetLicense().Serial);
					}
					catch (Exception e)
					{
						Log.Error(LogModule.PrivacyPalSettings, "Failed to update AME status: " + e.Message);
					}
				}, null);

			// The wait is capped at 10000 ms, after which the method returns whether or not the
			// task has finished.
			if (wait)
			{
				t.Wait(10000);
			}
		}

		public static int ReadSetting(ISettingsServiceHost settings, string key, string value, int defvalue)
		{
			if (settings == null)
			{
				Log.Warning(LogModule.PrivacyPalSettings, "NULL settings service, using default value");
				return defvalue;
			}

			try
			{
				// Any exception from GetValue or from Convert.ToInt32, such as FormatException on
				// "abc", returns defvalue. A null Value converts to 0, not to the default.
				return Convert.ToInt32(settings.GetValue(new SettingsGetArgs()
				{
					Section = key,
					Key = value,
					Default = defvalue.ToString()
				})
				.Value);
			}
			catch (Exception)
			{
				Log.Warning(LogModule.PrivacyPalSettings, "Invalid setting, using default value");
				return defvalue;
			}
		}

		public static int ReadSetting(ISettingsServiceHost settings, string key, string value, string defvalue)
		{
			// The default string is converted before the try in the int overload, so a non-numeric
			// defvalue throws to the caller.
			return ReadSetting(settings, key, value, Convert.ToInt32(defvalue));
		}

		public static string ReadStrSetting(ISettingsServiceHost settings, string key, string value, string defvalue)
		{
			if (settings == null)
			{
				Log.Warning(LogModule.PrivacyPalSettings, "NULL settings service, using default value");
				return defvalue;
			}

			var val = settings.GetValue(new SettingsGetArgs()
			{
				Section = key,
				Key = value,
				Default = defvalue
			});

			return val.Value;
		}
	}
}
