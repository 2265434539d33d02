/*
 * Base for scheduled tasks whose enabled flag and period come from a settings service resolved
 * from a Unity container, read from the FeatureSection section under keys built from the task
 * Name. With no container, or no registered settings service, tasks count as enabled and use the
 * supplied default period.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
	public abstract class MaintenanceScheduledTaskBase : ScheduledTaskBase
	{
		public IUnityContainer Container;

		public string FeatureSection = SettingsSections.Scheduler; 

		protected MaintenanceScheduledTaskBase() : this(null) {}

		protected MaintenanceScheduledTaskBase(IUnityContainer container)
		{
			Container = container;
		}

		protected bool IsEnabled()
		{
			if (Container != null && Container.IsRegistered<ISettingsService>())
			{
				var settingsService = Container.Resolve<ISettingsService>();
				var response = settingsService.GetValue(new SettingsGetArgs
				{
					Section = FeatureSection,
					Key = Name + "Enabled",
					Default = DefaultValue.Yes
				});

				Log.Verbose(LogModule.Scheduler, string.Format("Task {0} enabled: {1}", Name, response.Value));
				// The setting is compared to DefaultValue.Yes, so any other stored value disables
				// the task.
				return response.Value.Equals(DefaultValue.Yes);
			}

			return true;
		}
		
		protected int GetTaskPeriod(int defaultValue)
		{
			if (Container != null && Container.IsRegistered<ISettingsService>())
			{
				var settingsService = Container.Resolve<ISettingsService>();
				var response = settingsService.GetValue(new SettingsGetArgs
				{
					Section = FeatureSection,
					Key = Name + "Period",
					Default = defaultValue.ToString()
				});

				// A stored period that does not convert to an integer falls through to the
				// default.
				try
				{
					Log.Verbose(LogModule.Scheduler, string.Format("Scheduling task {0} every {1} hours", Name, response.Value));
					return Convert.ToInt32(response.Value);
				}
				catch (Exception)
				{
				}
			}

			return defaultValue;
		}
	}
}
