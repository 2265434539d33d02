/*
 * Sends a once-a-day Mixpanel profile update for this computer, driven by a one-shot timer whose
 * Elapsed handler calls SendUpdate. SendUpdate posts launcher properties, stores the current UTC
 * day in data storage, and re-arms the timer through StartRecurrentUpdateCheck. If the connection
 * monitor does not report Connected when the timer fires, nothing is sent and the schedule
 * restarts only when the monitor raises a Connected status change. A caller must invoke
 * StartRecurrentUpdateCheck once to arm the first run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using Dalrotia.Mixpanel;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost
{
	[Export(typeof (IMixPanelComputerProfileUpdater))]
	public class MixPanelComputerProfileUpdater : IMixPanelComputerProfileUpdater, IDisposable
	{
		private readonly IDataStorage dataStorage;
		private readonly IInternetConnectionMonitor internetConnectionMonitor;
		private readonly IOneShotTimer oneShotTimer;
		private bool disposed;

		[ImportingConstructor]
		public MixPanelComputerProfileUpdater(IDataStorage dataStorage, IInternetConnectionMonitor internetConnectionMonitor,
			IOneShotTimer oneShotTimer)
		{
			this.dataStorage = dataStorage;
			this.internetConnectionMonitor = internetConnectionMonitor;
			this.oneShotTimer = oneShotTimer;
			// SendUpdate re-arms the timer itself, so each elapse schedules the next one while the
			// connection stays up.
			this.oneShotTimer.Elapsed += (sender, args) => SendUpdate();
		}

		private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
		/// <summary>
		/// Added to the one-day wait so the next run lands slightly after a full day has passed
		/// since the stored day.
		/// </summary>
		private readonly TimeSpan updateIntervalDelay = TimeSpan.FromSeconds(10);

		private void OnInternetStatusChanged(object sender, StatusChangedEventArgs<InternetConnectionStatus> statusChangedEventArgs)
		{
			if (statusChangedEventArgs.NewStatus == InternetConnectionStatus.Connected)
			{
				// Unsubscribing first means later status changes cannot start a second schedule;
				// SendUpdate subscribes again if the connection is down on a later run.
				internetConnectionMonitor.StatusChanged -= OnInternetStatusChanged;
				StartRecurrentUpdateCheck();
			}
		}

		private void SendUpdate()
		{
			if (internetConnectionMonitor.LastKnownStatus != InternetConnectionStatus.Connected)
			{
				// The timer is not restarted on this path, so the next run depends entirely on
				// this handler seeing Connected.
				internetConnectionMonitor.StatusChanged += OnInternetStatusChanged;
				return;
			}
			logger.Value.Debug("Send Mixpanel computer profile update");
			string now = MixpanelEventTracker.GetMixpanelUtcDateTime();
			var onlyInitialValues = new Dictionary<string, object>
				{
					{"First Seen", now},
					{"Launcher '" + OeProductInfo.Instance.PartnerId + "' First Seen", now}
				};

			var ignoredProperties = new List<string>
				{
					"DeviceID",
					"Launcher " + OeProductInfo.Instance.PartnerId + " Language",
					"Launcher " + OeProductInfo.Instance.PartnerId + " Version",
					"Launcher " + OeProductInfo.Instance.PartnerId + " Download Source",
					"Launcher " + OeProductInfo.Instance.PartnerId + " Last Seen",
					"Launcher " + OeProductInfo.Instance.PartnerId + " First Seen"
				};
			var propertiesValues = new Dictionary<string, object>();

			int accountCount = GetAccountCount();
			propertiesValues["Launcher '" + OeProductInfo.Instance.PartnerId + "' Language"] = OeProductInfo.Instance.Culture.GetLongLanguage();
			propertiesValues["Launcher '" + OeProductInfo.Instance.PartnerId + "' Version"] = OeProductInfo.Instance.CurrentVersion.ToString();
			propertiesValues["Launcher '" + OeProductInfo.Instance.PartnerId + "' Download Source"] = OeSharedSettings.DownloadSource;
			propertiesValues["Launcher '" + OeProductInfo.Instance.PartnerId + "' Last Seen"] = now;
			propertiesValues["Launcher '" + OeProductInfo.Instance.PartnerId + "' Accounts"] = accountCount;

			if (OeProductInfo.Instance.IsMasterLauncher)
			{
				onlyInitialValues.Add("Launcher First Seen", now);
				// Calls the time helper a second time, so this value may differ slightly from the
				// one stored in now.
				propertiesValues["Launcher Last Seen"] = MixpanelEventTracker.GetMixpanelUtcDateTime();
				propertiesValues["Launcher Accounts"] = accountCount;
			}

			OeMixpanelEventTracker.Instance.UpdateProfile(propertiesValues, onlyInitialValues, ignoredProperties);
			// Stores midnight UTC of today as Unix time text, not the send time. If an update is
			// sent at 15:00 UTC, a later check measures 15 hours since the stored value and waits
			// 24h - 15h + 10s, which is about 9 hours, just past the next UTC midnight.
			string updateDay = DateTime.UtcNow.Date.ToUnixTime().ToString(CultureInfo.InvariantCulture);
			dataStorage.SetApplicationProperty("LastMixpanelComputerProfileUpdateDate", updateDay);
			StartRecurrentUpdateCheck();
		}

		public void StartRecurrentUpdateCheck()
		{
			// Falls back to 1 ms if the calculation throws, so the update runs almost at once
			// instead of never.
			var interval = TimeSpan.FromMilliseconds(1);
			try
			{
				interval = GetRemainingTimeSpanTillNextUpdate();
			}
			catch (Exception exc)
			{
				logger.Value.Error(exc, "Can't calculate time span to next update.");
			}
			oneShotTimer.Start(interval);
		}

		private TimeSpan GetRemainingTimeSpanTillNextUpdate()
		{
			var lastUpdate = dataStorage.GetApplicationProperty("LastMixpanelComputerProfileUpdateDate");
			// With no stored date, no update has been recorded yet, so the update is due at once.
			if (string.IsNullOrEmpty(lastUpdate))
			{
				return TimeSpan.FromMilliseconds(1);
			}
			var lastUpdateSpan = CalculateTimeSpanFromLastUpdate(lastUpdate);
			if (lastUpdateSpan == TimeSpan.MaxValue)
			{
				return TimeSpan.FromMilliseconds(1);
			}
			var rest = TimeSpan.FromDays(1) - lastUpdateSpan + updateIntervalDelay;
			// Negative when more than a day plus the delay has passed since the stored day, which
			// means the update is overdue.
			if (rest.TotalMilliseconds < 0)
			{
				return TimeSpan.FromMilliseconds(1);
			}
			return rest;
		}

		private TimeSpan CalculateTimeSpanFromLastUpdate(string lastUpdate)
		{
			double unixTime;
			if (double.TryParse(lastUpdate, out unixTime))
			{
				var updateTime = unixTime.FromUnixTime();
				return DateTime.UtcNow.Subtract(updateTime);
			}
			// MaxValue marks a stored value that is not a number, and the caller treats that case
			// as due now.
			return TimeSpan.MaxValue;
		}

		private int GetAccountCount()
		{
			var allUserSids = dataStorage.GetAllUserSids();
			var profileIds = allUserSids.Select(userSid => dataStorage.GetUserProperty(userSid, "ProfileId"));
			// Only users with a non-empty ProfileId property are counted.
			return profileIds.Count(id => !string.IsNullOrEmpty(id));
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeated Dispose calls return here, so the timer is disposed only once.
			if (disposed)
			{
				return;
			}
			if (disposing)
			{
				if (oneShotTimer != null)
				{
					oneShotTimer.Dispose();
				}
			}
			disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
