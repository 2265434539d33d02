/*
 * Prevents concurrent Fallback Updater installer runs with a named mutex. The constructor creates
 * the mutex and, only when this call created it, tries to take it without waiting. IsFirst is true
 * when that succeeded, and also when creating the mutex threw, so a creation failure never blocks
 * the caller. Dispose releases ownership if held and closes the handle.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    [ExportEx(typeof(ISingleInstance))]
    internal sealed class SingleInstance : ISingleInstance
    {
        private readonly ILogger _logger = LoggerFactory.GetLogger<SingleInstance>();
        private readonly Mutex _mutex;

        private readonly bool _isFirst;
        private readonly bool _hasOwnership;

        public SingleInstance()
        {
            // Grants full control to the World SID so that processes under any account can open
            // the same named mutex.
            var allowEveryoneRule =
                new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    MutexRights.FullControl, AccessControlType.Allow);
            var securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);

            try
            {
                _mutex = new Mutex(false, ProductDefinitions.FallbackUpdaterInstallerMutexName, out _isFirst,
                    securitySettings);
                if (_isFirst)
                {
                    // TimeSpan.Zero makes this a non-blocking attempt. A later instance finds the
                    // existing mutex, gets _isFirst false, and its IsFirst is false.
                    _hasOwnership = _mutex.WaitOne(TimeSpan.Zero);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to create Fallback Updater installer single instance");
            }
        }

        public bool IsFirst => !IsMutexInitialized() || (_isFirst && _hasOwnership);

        public void Dispose()
        {
            if (_hasOwnership)
            {
                _mutex?.ReleaseMutex();
            }

            _mutex?.Close();
        }

        private bool IsMutexInitialized()
        {
            return _mutex != null;
        }
    }
}
