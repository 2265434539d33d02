/*
 * A one-time task that turns notifications back on by writing 0 to SilentMode under the user
 * interface settings key, scheduled from the SilentModeOff value.
 */
using System;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
	public class DisableSilentModeScheduledTask : ScheduledTaskBase
	{
		private string _regKey;

		public DisableSilentModeScheduledTask()
		{
			_regKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, SettingsSections.UserInterface);
			TaskType = ScheduledTaskType.OneTime;
			Name = ScheduledTaskId.DisableSilentMode.ToString();

			int days = RegistryHelper.ReadInteger(_regKey, "SilentModeOff", Defaults.SilentModeOff);
			// A value of 0 schedules the run 4 hours ahead and 1 schedules it 12 hours ahead.
			// Values from 2 to 14399 are taken as seconds, so 600 runs it in 10 minutes. Anything
			// else, including negatives, uses 4 hours.
			switch (days)
			{
				case 0:	FirstRunDateTime = DateTime.Now.AddHours(4); break;
				case 1: FirstRunDateTime = DateTime.Now.AddHours(12);break;
				default:
					if (days > 0 && days < 4 * 60 * 60)  // Less than 4 hours 
						FirstRunDateTime = DateTime.Now.AddSeconds(days);
					else
						FirstRunDateTime = DateTime.Now.AddHours(4);
						break;
			}
		}

		public override void Start()
		{
			Registry.SetValue(_regKey, "SilentMode", 0, RegistryValueKind.DWord); // Enable notifications
		}

		public override void Stop() {}

		public override bool IsRunning()
		{
			return false;
		}
	}
}
