using System;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using Microsoft.Practices.Unity;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Timer for periodically checking license states in order to gain changes during parallel running UI and launcher.
    /// Timer is stopped when license updated or when canceled. 
    /// </summary>
    public class LicenseUpdateTimer : IDisposable
    {
        private const int TimerCheckTimeout = 600000; //10 minutes

        private const int TimerCheckInverval = 15000; //15 seconds

        private Task _timerTask;

        private CancellationTokenSource _timerCancelToken;

        /// <summary>
        /// Unity container.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// License service.
        /// </summary>
        [Dependency]
        public ILicenseService LicenseService { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LicenseUpdateTimer()
        {
            _timerCancelToken = null;
            _timerTask = null;
        }

        /// <summary>
        /// Check whether timer is started.
        /// </summary>
        /// <returns>Whether timer is started or not.</returns>
        private bool IsTimerActive()
        {
            return _timerTask != null && _timerCancelToken != null;
        }

        /// <summary>
        /// Comparing license states.
        /// </summary>
        /// <param name="license1">First license state.</param>
        /// <param name="license2">Second license state.</param>
        /// <returns>Whether licenses are identical.</returns>
        private bool EqualLicenseState(LicenseResponse license1, LicenseResponse license2)
        {
            return license1.Product == license2.Product
                   && license1.Available == license2.Available
                   && license1.Code == license2.Code
                   && license1.Email == license2.Email
                   && license1.Serial == license2.Serial
                   && license1.Expiration == license2.Expiration;
        }

        /// <summary>
        /// Starts timer.
        /// </summary>
        public void Start()
        {
            // Calling Start twice while running is a no-op rather than a second polling task.
            if (IsTimerActive())
            {
                return;
            }

            Log.Verbose(LogModule.Launcher, "Starting LicenseUpdateTimer");
            _timerCancelToken = new CancellationTokenSource();

            _timerTask = TaskFactory.Start("LicenseUpdateTimer", () =>
            {
                var elapsedTime = 0;
                // The baseline is read once on the worker thread; every later poll is compared
                // against this first snapshot, not the previous poll.
                var oldLicense = LicenseService.GetLicense();

                while (!_timerCancelToken.IsCancellationRequested)
                {
                    // Sleeps 15 seconds per round but wakes at once when Stop cancels the token,
                    // so Stop never waits out a full interval.
                    _timerCancelToken.Token.WaitHandle.WaitOne(TimerCheckInverval);
                    // Counts nominal time, not real time: 40 rounds of 15000 ms reach the 600000
                    // ms limit even if GetLicense calls themselves take longer.
                    elapsedTime += TimerCheckInverval;

                    // Re-checked after the wait so a cancel that arrived during the sleep does not
                    // trigger one more poll and UI update.
                    if (!_timerCancelToken.IsCancellationRequested)
                    {
                        Log.Verbose(LogModule.Launcher, "LicenseUpdateTimer: Polling current license");
                        var newLicense = LicenseService.GetLicense();
                        if (!EqualLicenseState(oldLicense, newLicense))
                        {
                            Log.Verbose(LogModule.Launcher, "LicenseUpdateTimer: License changed, updating UI");
                            // Resolved by name from the container on the worker thread; the same
                            // registered instance is what the activation screen shows.
                            var licensesViewModel = (ActivationWindowViewModel)Container.Resolve<object>("ActivationWindowViewModel");
                            licensesViewModel.UpdateLicenseInformation();
                            // The indexer sets the value by the name "ActivationSuccessful" rather
                            // than through a typed property.
                            licensesViewModel["ActivationSuccessful"] = newLicense.ValidPaid();
                            Messenger.Default.Send(new RefreshSettingsMessage(RefreshSettingsMessageName.License));
                            // One detected change ends the timer; Start must be called again to
                            // watch for further changes.
                            break;
                        }
                    }

                    // Checked even on a cancelled round, but cancellation also ends the loop
                    // through the while condition.
                    if (elapsedTime >= TimerCheckTimeout)
                    {
                        Log.Verbose(LogModule.Launcher, "LicenseUpdateTimer: No new license found, stopping timer");
                        break;
                    }
                }
                // Clearing both fields lets IsTimerActive report false, so a later Start can
                // launch a new task.
                _timerTask = null;
                _timerCancelToken = null;
            }, _timerCancelToken.Token);
        }

        /// <summary>
        /// Stops timer, and waits for timer thread to stop.
        /// </summary>
        public void Stop()
        {
            if (IsTimerActive())
            {
                Log.Verbose(LogModule.Launcher, "Stopping LicenseUpdateTimer");
                _timerCancelToken.Cancel();
                // Waits at most 3 seconds; if the task is still inside GetLicense or the UI
                // update, Stop returns anyway.
                _timerTask.Wait(3000);

                _timerTask = null;
                _timerCancelToken = null;
            }
        }

        /// <summary>
        /// Disposes timer, and waits for timer thread to stop.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
