/*
 * Polls the license on a background task and raises LicenseNotification when a non-trial license
 * is within ten days of expiry or past it. After an initial five second wait, the loop checks once
 * per period and skips checks while the service is down or silent mode is on. It ends when Stop
 * cancels the token. The period comes from a setting read once at Start.
 */
using System;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    public class LicenseWatcher
    {
        /// <summary>
        /// Milliseconds waited before the first check; cancellation during this wait ends the task
        /// without any check.
        /// </summary>
        private const int InitialDelay = 5000;
        private readonly IUnityContainer _container;
        private LicenseResponse _license;
        private CancellationTokenSource _cancellationTokenSource;
        public event EventHandler<EventArgs> LicenseNotification;

        public LicenseWatcher(IUnityContainer container)
        {
            _container = container;
        }

        public void Start()
        {
            TimeSpan checkPeriod = GetCheckPeriod();
            _cancellationTokenSource = new CancellationTokenSource();
            TaskFactory.Start("TrayLicenseWatcher",
            () =>
            {
                try
                {
                    // WaitOne returns true when the token is cancelled, which ends the task; false
                    // means the timeout passed.
                    bool exit = _cancellationTokenSource.Token.WaitHandle.WaitOne(InitialDelay);
                    if (exit)
                    {
                        return;
                    }

                    do
                    {
                        if (_container.Resolve<ServiceCommunicator>().ServiceRunning() && !Utils.IsSilentMode(_container))
                        {
                            if (RemindLicense())
                            {
                                // The handler is copied so an unsubscribe between the null check
                                // and the call cannot null it; the event is raised on the
                                // background task thread.
                                var handler = LicenseNotification;
                                if (handler != null)
                                {
                                    handler(this, new EventArgs());
                                }
                            }
                        }

                        exit = _cancellationTokenSource.Token.WaitHandle.WaitOne(checkPeriod);
                    } while (!exit);
                }
                catch (Exception exp)
                {
                    Log.Error(LogModule.LicenseWatcher, string.Concat("Unknown error while watching license: ", exp.Message));
                }
            }, _cancellationTokenSource.Token, null);
        }

        /// <summary>
        /// Cancelling wakes the waiting loop; clearing the field makes a second Stop do nothing.
        /// </summary>
        public void Stop()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = null;
            }
        }

        private TimeSpan GetCheckPeriod()
        {
            // The default is in hours, while any other setting value is in seconds. Example: "600"
            // gives ten minutes, and "2" is raised to the five second floor. An unparsable value
            // is logged and the default hours are returned.
            TimeSpan checkPeriod = TimeSpan.FromHours(Convert.ToDouble(Defaults.LicenseCheckPeriod));
            try
            {
                string value = Utils.ReadSetting(_container, SettingsSections.General, "LicenseCheckPeriod", Defaults.LicenseCheckPeriod);
                if (Defaults.LicenseCheckPeriod.Equals(value))
                {
                    return checkPeriod;
                }

                const double MinSeconds = 5.0d;
                checkPeriod = TimeSpan.FromSeconds(Convert.ToDouble(value));
                if (checkPeriod.TotalSeconds < MinSeconds)
                {
                    checkPeriod = TimeSpan.FromSeconds(MinSeconds);
                }
                return checkPeriod;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SystrayMain, "Can't read setting LicenseCheckPeriod, " + ex.Message);
                return checkPeriod;
            }
        }

        private bool ReadLicenseInfo()
        {
            // On failure _license keeps its earlier value, but false tells RemindLicense to skip.
            LicenseResponse licenseResponse = _container.Resolve<ServiceCommunicator>().GetLicense();
            if (licenseResponse.Response == EResponse.E_CommunicationFailed || licenseResponse.Response == EResponse.E_NotImplementedFunctionality)
            {
                return false;
            }

            _license = licenseResponse;
            return true;
        }

        private bool RemindLicense()
        {
            try
            {
                if (!ReadLicenseInfo())
                {
                    return false;
                }

                // No reminder is given while that application window is found.
                if (GlobalFunctions.FindWindowByClassAndTitleErrorHandled("Dalrotia.SystemSpeedup.UI.Application.exe", Localization.QuaneTo) > 0)
                {
                    return false;
                }

                const double RemindDays = 10.0;
                // Days are rounded up: 9.2 days left gives 10 and reminds, while 10.1 gives 11 and
                // does not. An expired license gives zero or less and also reminds if it is still
                // available and not Trial.
                double days = Math.Ceiling((_license.Expiration - DateTime.Now).TotalDays);
                return _license.Available
                    && _license.Product != LicenseProduct.Trial
                    && days <= RemindDays;
            }
            catch (Exception exp)
            {
                // Errors are logged and count as no reminder.
                Log.Error(LogModule.LicenseWatcher, string.Concat("Can't get buy license text for systray, error = ", exp.Message));
            }

            return false;
        }
    }
}
