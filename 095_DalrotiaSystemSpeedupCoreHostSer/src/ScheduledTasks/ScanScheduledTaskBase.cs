/*
 * Provides the base for scheduled tasks that drive scanner services. Start builds the list of
 * scanner services once for scanner-capable entries, asks the subclass for start arguments, and
 * starts each service. Stop cancels them and waits until none reports Busy. The class also guesses
 * the interactive user session by finding the first running process from a fixed list of
 * executables and taking its session id.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    public abstract class ScanScheduledTaskBase : MaintenanceScheduledTaskBase
    {
        /// <summary>
        /// Null until the first Start. Subclasses can read it, and IsRunning treats null or empty
        /// as not running.
        /// </summary>
        protected List<IScannerServiceCommunication> _scanners;

        /// <summary>
        /// Passes a null container, so anything that resolves services needs Container set later.
        /// </summary>
        protected ScanScheduledTaskBase() :
            this(null)
        {
        }

        protected ScanScheduledTaskBase(IUnityContainer container)
            : base(container)
        {
            _scanners = null;
        }

        public override bool IsRunning()
        {
            if (_scanners == null || _scanners.Count == 0)
            {
                return false;
            }
            
            return _scanners.Any(s => s.GetStatus().Response == EResponse.Busy);
        }

        private void InitializeScanners()
        {
            if (_scanners == null)
            {
                _scanners = new List<IScannerServiceCommunication>();
                foreach (var scanner in GlobalDefinitions.SupportedScanners.Where(scanner => scanner.SupportsMode(CleanerInfoSupportedModes.Scanner)))
                {
                    if (Container.IsRegistered<IScannerServiceCommunication>(scanner.Name))
                    {
                        _scanners.Add(Container.Resolve<IScannerServiceCommunication>(scanner.Name));
                    }
                }
            }
        }

        private bool GetSessionIdFromProcess(string name, ref int id)
        {
            // GetProcessesByName expects a name without its extension, so ".exe" is stripped
            // first. When several matches exist, the first returned decides the session, and id is
            // left untouched when none is found.
            var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name));
            if (processes.Any())
            {
                id = processes.First().SessionId;
                return true;
            }
            return false;
        }

        protected int GuessActiveUserSessionId()
        {
            const int SddeaultSessionId = 1;
            var id = 1;
            // Checks run in order: the UI application, then the systray, then Explorer. The first
            // process found wins, so a lone Explorer running in session 2 yields 2. If none is
            // running, session 1 is returned.
            if (GetSessionIdFromProcess("Dalrotia.SystemSpeedup.UI.Application.exe", ref id) ||
                GetSessionIdFromProcess("Dalrotia.SystemSpeedup.UI.Systray.exe", ref id) ||
                GetSessionIdFromProcess("Explorer.exe", ref id))
            {
                Log.Verbose(LogModule.HostSettings, "Guessing session id success: " + id);
                return id;
            }
            Log.Verbose(LogModule.HostSettings, "Using default session id of first user");
            return SddeaultSessionId;
        }

        public override void Start()
        {
            Log.Verbose(LogModule.HostSettings, "Starting task " + Name);
                if (!IsEnabled())
                {
                    return;
                }

                // Runs before the arguments are requested, so IsRunning and Stop can see the
                // scanners after any Start call.
                InitializeScanners();

                var args = GetScannerStartArgs();
                // A null result means the subclass declined this run, for example because
                // conditions for a scan were not met.
                if (args == null)
                {
                    Log.Verbose(LogModule.HostSettings, "No args to start task " + Name);
                    return;
                }

                foreach (var scanner in _scanners)
                {
                    scanner.StartScan(args);
                }
        }

        public override void Stop()
        {
            Log.Verbose(LogModule.HostSettings, "Stopping task " + Name);
            if (_scanners == null || _scanners.Count == 0)
            {
                return;
            }

            foreach (var scanner in _scanners)
            {
                scanner.CancelScan();
            }

            // Polls every 200 ms until no scanner reports Busy. There is no try/catch here, so
            // exceptions from cancelling or polling reach the caller.
            while (!_scanners.All(scanner => scanner.GetStatus().Response != EResponse.Busy))
            {
                System.Threading.Thread.Sleep(200);
            }
        }

        public override bool CanStart()
        {
            // Looks up repair services under every supported scanner name, without filtering by
            // mode. A scan may start only when none of them reports Busy, and an empty list allows
            // the start.
            var cleaners =
                GlobalDefinitions.SupportedScanners.Where(
                    scanner => Container.IsRegistered<IRepairServiceCommunication>(scanner.Name))
                    .Select(scanner => Container.Resolve<IRepairServiceCommunication>(scanner.Name))
                    .ToList();
            var result = cleaners.All(cleaner => cleaner.GetStatus().Response != EResponse.Busy);
            Log.Verbose(LogModule.HostSettings, "Task startable " + Name + ": " + result);
            return result;
        }

        protected abstract ScannerStartScanArgs GetScannerStartArgs();
    }
}
