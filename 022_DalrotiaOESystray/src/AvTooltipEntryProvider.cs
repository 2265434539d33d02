/*
 * Keeps the antivirus lines of the tray tooltip current. One line shows the protection status, fed
 * by an ACP subscription; the other shows the last update as today, yesterday or a number of days
 * ago. Each change to either value raises TooltipTextChanged, so the tooltip owner rereads
 * TooltipItemTexts. A one-shot timer fires just after midnight and is restarted each time it
 * fires, so the relative day text refreshes when the date rolls over.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.Antivirus;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.UiCore;
using ServiceStack.Text;
using ResourcesEvreBexMiniGui = Dalrotia.OE.Systray.Properties.ResourcesEvreBexSystray; // the tray's resources hold MiniGui's tooltip texts

namespace Dalrotia.OE.Systray
{
    public class AvTooltipEntryProvider : IToolTipEntryProvider, IDisposable
    {
        private readonly IOneShotTimer tooltipUpdateTimer;
        /// <summary>
        /// The new value is compared with this one before storing, so repeated identical statuses
        /// raise no change event.
        /// </summary>
        private ProtectionStatus currentProtectionStatus;
        private DateTime? currentLastUpdate;
        private bool disposed;

        // The tray (081) gives the ACP broker: the antivirus's app status (launcher.proxy.antivirus /app-statuses) is the source.
        public AvTooltipEntryProvider(IAcpMessageBroker acpMessageBroker, IOneShotTimer tooltipUpdateTimer)
        {
            acpMessageBroker.CreateSubscription<AvAppStatus>(new ResourceLocation { Host = "launcher.proxy.antivirus", Path = "/app-statuses" }, OnMessageReceived);

            this.tooltipUpdateTimer = tooltipUpdateTimer;
            // The handler is attached before the first Start, so the first elapse already reaches
            // UpdateTooltipOnDateChanged.
            tooltipUpdateTimer.Elapsed += (sender, args) => UpdateTooltipOnDateChanged();
            tooltipUpdateTimer.Start(TimeSpanUntilMidnight);
        }

        public event EventHandler TooltipTextChanged;

        /// <summary>
        /// Holds at most two lines, status first. A line is left out while its source is Invalid or
        /// unset, so the list can be empty.
        /// </summary>
        public IList<string> TooltipItemTexts
        {
            get
            {
                var result = new List<string>();

                string protectionStatusText = GetProtectionStatusText();
                if (!string.IsNullOrEmpty(protectionStatusText))
                    result.Add(protectionStatusText);

                string lastUpdateText = GetLastUpdateText();
                if (!string.IsNullOrEmpty(lastUpdateText))
                    result.Add(lastUpdateText);

                return result;
            }
        }

        private TimeSpan TimeSpanUntilMidnight
        {
            get
            {
                DateTime now = DateTime.Now;
                // The target is 00:00:01 on the next day. Example: at 23:59:30 the span is 31
                // seconds; at 00:00:00.5 it is 24 hours and half a second, so the span is always
                // positive.
                DateTime currentDayMidnightPlusOneSecond = new DateTime(now.Year, now.Month, now.Day, 0, 0, 1);
                DateTime nextDayMidnightPlusOneSecond = currentDayMidnightPlusOneSecond.AddDays(1);

                return nextDayMidnightPlusOneSecond - now;
            }
        }

        private string GetLastUpdateText()
        {
            if (!currentLastUpdate.HasValue)
                return string.Empty;

            string convertLastUpdateToDays = ConvertLastUpdateToDays(currentLastUpdate.Value);
            return ResourcesEvreBexMiniGui.LastUpdate + " " + convertLastUpdateToDays;
        }

        private string GetProtectionStatusText()
        {
            if (currentProtectionStatus == ProtectionStatus.Invalid)
                return string.Empty;

            // Only Protected shows the protected text; any other value except Invalid shows the
            // warning text.
            return ResourcesEvreBexMiniGui.Status + " " + (currentProtectionStatus == ProtectionStatus.Protected
                ? ResourcesEvreBexMiniGui.statusProtected
                : ResourcesEvreBexMiniGui.statusWarning);
        }

        private void FireTooltipTextChanged()
        {
            TooltipTextChanged.SafeInvoke(this, EventArgs.Empty);
        }

        // The app state's tray state "ok" means protected (the ACP app status carries no last-update date).
        private void OnMessageReceived(Notification<AvAppStatus> notification)
        {
            var status = notification.Payload?.Data?.Attributes;
            // Payloads missing any level, or whose section value isn't an AppStateModel, are
            // ignored; any tray state other than exactly "ok" counts as not protected.
            if (status?.SectionValue is AppStateModel appState)
            {
                UpdateTooltipOnProtectionStatusChanged(appState.SystrayState == "ok" ? ProtectionStatus.Protected : ProtectionStatus.NotProtected);
            }
        }

        private void UpdateTooltipOnProtectionStatusChanged(ProtectionStatus protectionStatus)
        {
            if (currentProtectionStatus != protectionStatus)
            {
                currentProtectionStatus = protectionStatus;
                FireTooltipTextChanged();
            }
        }

        private void UpdateTooltipOnAvUpdateChanged(string lastUpdateDate)
        {
            // Expects seconds since the Unix epoch as text; input that doesn't parse is ignored
            // and keeps the old date.
            if (!double.TryParse(lastUpdateDate, out var unixTimeStamp))
            {
                return;
            }

            DateTime newLastUpdateDate = unixTimeStamp.FromUnixTime();
            // The first parsed date always raises the event; later ones raise it only when they
            // differ.
            if (!currentLastUpdate.HasValue || newLastUpdateDate != currentLastUpdate.Value)
            {
                currentLastUpdate = newLastUpdateDate;
                FireTooltipTextChanged();
            }
        }

        private void UpdateTooltipOnDateChanged()
        {
            // Raised even when nothing else changed, because the day count in the last-update text
            // depends on today's date.
            FireTooltipTextChanged();

            // Restart OneShotTimer to trigger "UpdateTooltipOnDateChanged" next midnight.
            tooltipUpdateTimer?.Start(TimeSpanUntilMidnight);
        }

        private string ConvertLastUpdateToDays(DateTime dateTime)
        {
            int diffDays;
            DateTime now = DateTime.Now;
            // Compares calendar dates, so the time of day doesn't matter. Example: an update three
            // days back gives 3 and the DaysAgo format; a date after today gives zero or less and
            // reads as Today.
            diffDays = now.Date.Subtract(dateTime.Date).Days;

            if (diffDays <= 0)
                return ResourcesEvreBexMiniGui.Today;

            if (diffDays == 1)
                return ResourcesEvreBexMiniGui.Yesterday;

            return string.Format(ResourcesEvreBexMiniGui.DaysAgo, diffDays);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops; the timer is disposed only on the
        /// disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && tooltipUpdateTimer != null) tooltipUpdateTimer.Dispose();

                disposed = true;
            }
        }
    }
}
