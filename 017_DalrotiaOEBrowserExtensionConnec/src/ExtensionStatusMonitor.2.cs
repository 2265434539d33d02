/*
 * Polls a browser product info object on a timer to learn whether a given extension is installed.
 * It raises OnExtensionStatusChanged only when a check differs from the last stored result.
 * StartWatching takes the baseline reading, then subscribes to the timer and starts it. Each tick
 * rechecks, stores the new value and raises the event. StopWatching unsubscribes and stops the
 * timer.
 */
using System;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

using ITimer = Dalrotia.OE.WinCore.Interface.ITimer;
namespace Dalrotia.OE.BrowserExtensionConnector
{
    public class ExtensionStatusMonitor<T> where T : IBrowserProductInfo
    {

        public event ExtensionStatusChangedEventHandler OnExtensionStatusChanged;
        internal bool ExtensionIsInstalled
        {
            get;
            set;
        }

        private readonly T browserProductInfo;
        private readonly string extensionId;
        private readonly ITimer timer;


        /// <summary>
        /// The timer is injected, so the polling interval and tick source come from the caller.
        /// </summary>
        public ExtensionStatusMonitor(T browserProductInfo, string extensionId, ITimer timer)
        {
            this.browserProductInfo = browserProductInfo;
            this.extensionId = extensionId;
            this.timer = timer;
        }


        /// <summary>
        /// starts the watch process
        /// </summary>
        /// <param name="timeSpan">every timeSpan time interval will detect if the extension is installed or not
        /// and will fire a OnExtensionStatusChanged event if detect that the status has been changed
        /// </param>
        public void StartWatching(TimeSpan timeSpan)
        {
            var browserInfo = this.browserProductInfo;
            // Reading the baseline before the timer starts means no event fires for the state that
            // already exists; only later changes are reported.
            ExtensionIsInstalled = browserInfo.ExtensionIsInstalled(extensionId);
            timer.Elapsed += TimerElapsed;
            timer.Start(timeSpan);
        }

        public void StopWatching()
        {
            timer.Elapsed -= TimerElapsed;
            timer.Stop();
        }

        private void TimerElapsed(object sender, EventArgs e)
        {
            var browserInfo = this.browserProductInfo;
            var extensionIsInstalled = browserInfo.ExtensionIsInstalled(extensionId);
            // Example: if the stored value is false and the check returns true, the value is set
            // to true and the event is raised with true. If the check returns false again, nothing
            // happens.
            if (ExtensionIsInstalled != extensionIsInstalled )
            {
                ExtensionIsInstalled = extensionIsInstalled;
                ExtensionStatusChangedEventHandler();
            }
        }

        protected virtual void ExtensionStatusChangedEventHandler()
        {
            // With no subscribers, the stored state is still updated, but no args object is built.
            if (OnExtensionStatusChanged != null)
            {
                var args = new ExtensionStatusChangedEventArgs()
                               {
                                   ExtensionIsInstalled = ExtensionIsInstalled
                               };
                OnExtensionStatusChanged(this, args);
            }
        }
    }
}
