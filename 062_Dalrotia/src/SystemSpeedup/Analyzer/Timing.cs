/*
 * Runs an action no more often than the SoftwareMinimumInterval setting allows, and remembers the
 * last run across processes in a registry value under the local machine hive. A thread-pool timer
 * fires first after SoftwareWarmupDelay and then every SoftwareCheckPeriod. Each tick calls
 * CheckTime, which does nothing if the last run is too recent.
 */
using System;
using System.Threading;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Analyzer
{
    internal class Timing : IDisposable
    {
        private readonly string _regKey;
        private const string _regValue = "SpeedupPlgLastCheck";
        private Timer _periodicalCheck;
        /// <summary>
        /// Defaults to one day ago and stays that way when the registry value can't be read.
        /// </summary>
        private DateTime _lastUdpate = DateTime.Now.AddDays(-1);
        private Action _dueAction;

        public Timing(Action isDue)
        {
            // On a 64-bit OS the path goes through the WOW6432Node branch.
            _regKey = SoftwareDetector.SystemInfo.IsOS64Bit() ? @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Dalrotia\Launcher" : @"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Launcher";
            _dueAction = isDue;
            try
            {
                // The value holds DateTime ticks. If it is missing, either the boxed DateTime
                // default or a null fails the cast to long, the exception is swallowed, and the
                // one-day-ago default stays.
                _lastUdpate = new DateTime((long)Registry.GetValue(_regKey, _regValue, _lastUdpate));
            }
            catch
            {}
            _periodicalCheck = new Timer(state => CheckTime(), null, Settings.Get(SettingName.SoftwareWarmupDelay), Settings.Get(SettingName.SoftwareCheckPeriod));
        }

        private void CheckTime()
        {
            // Example: with an interval of 3600 seconds and a last run 30 minutes ago, the tick
            // returns without doing anything.
            if (_lastUdpate > DateTime.Now.AddSeconds(-Settings.Get(SettingName.SoftwareMinimumInterval)))
            {
                return;
            }

            // The in-memory time is updated before the registry write and the action, so a failed
            // write or action still waits a full interval. If the write throws, the action is not
            // invoked on this tick.
            _lastUdpate = DateTime.Now;
            try
            {
                Registry.SetValue(_regKey, _regValue, DateTime.Now.Ticks, RegistryValueKind.QWord);
                _dueAction?.Invoke();
            }
            catch
            {}
        }

        public void Dispose()
        {
            _periodicalCheck.Dispose();
        }
    }
}
