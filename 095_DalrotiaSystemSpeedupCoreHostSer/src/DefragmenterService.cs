// The host defragmenter the host program (120), the file shredder (TRIM) and the boot optimizer resolve as
// IDefragmenterServiceHost, declared nowhere in SystemSpeedup; after the Optimizer host's (030). The engine is the
// native defrag DLL behind DefragDll (a Windows host part); TRIM runs Windows' own defrag.exe.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>Defragments the requested drives one after another; GetStatus answers Busy while a run goes on.</summary>
    public class DefragmenterService : HostBaseService, IDefragmenterServiceHost
    {
        /// <summary>
        /// Guards the busy check in Start, the swap of _drives and _requester, the snapshot in
        /// GetStatus, the stop in Cancel and the clearing of _dll at the end of Run, so these never
        /// interleave.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Replaced with a new list on every accepted Start; Run updates the items in place, which
        /// is why GetStatus hands out clones instead of the live objects.
        /// </summary>
        private List<DefragmenterDriveStatus> _drives = new List<DefragmenterDriveStatus>();
        private DefragRequester _requester;
        private IDefragDll _dll;
        /// <summary>
        /// Event of the drive now running; Cancel sets it so that Run stops waiting on a drive the
        /// DLL will no longer finish.
        /// </summary>
        private ManualResetEvent _finished;
        /// <summary>
        /// Reset by Start and set by Cancel; Run reads it before each drive and again after each
        /// wait.
        /// </summary>
        private bool _cancel;

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        public event EventHandler<DefragmenterProgressEventArgs> OnProgress;

        public DefragmenterGetStatusResponse GetStatus()
        {
            // A non-null _dll means a run is going on, from the Start that resolved it until the
            // last line of Run clears it.
            lock (_lock)
                return new DefragmenterGetStatusResponse
                {
                    Response = _dll != null ? EResponse.Busy : EResponse.Success, Requester = _requester,
                    Drives = _drives.Select(d => d.Clone()).ToList(),
                };
        }

        public DefaultResponse Start(StartDefragmenterArgs args)
        {
            lock (_lock)
            {
                // A second Start during a run answers Busy and leaves the running drive list and
                // requester as they are.
                if (_dll != null) return new DefaultResponse { Response = EResponse.Busy };
                _requester = args.Requester;
                _cancel = false;
                _drives = args.Drives.Select(d => new DefragmenterDriveStatus { Drive = d.Drive, Mode = d.Mode }).ToList();
                // Assigning _dll inside the lock is what makes later calls see Busy; IDefragDll is
                // registered transient, so each run gets its own instance.
                _dll = Container.Resolve<IDefragDll>();
            }
            // The drives are processed on a background task, so Success here means the run was
            // accepted, not that it finished.
            TaskFactory.Start("Defragmenter", Run);
            return new DefaultResponse { Response = EResponse.Success };
        }

        private void Run()
        {
            foreach (var drive in _drives)
            {
                if (_cancel) break;
                // A fresh event per drive: the local copy is captured by onFinished, and the field
                // lets Cancel reach the same event.
                var finished = _finished = new ManualResetEvent(false);
                Action onFinished = () => finished.Set();
                OnProgressHandler onProgress = permille =>
                {
                    // The DLL reports per mille, so dividing by 10 gives a percentage: 735 becomes
                    // 73.5.
                    drive.StageProgress = permille / 10f;
                    OnProgress?.Invoke(this, new DefragmenterProgressEventArgs { Progress = drive.TotalProgress });
                };
                // The stage argument is ignored; each notice moves the drive one stage further.
                OnNextStageHandler onNextStage = stage => drive.CurrentStageIndex++;
                _dll.OnFinished += onFinished;
                _dll.OnProgress += onProgress;
                _dll.OnNextStage += onNextStage;
                try
                {
                    // Waits only when the DLL accepted the drive; when Start returns false,
                    // control goes straight on to the statistics.
                    if (_dll.Start(drive.Drive, drive.Mode))
                        finished.WaitOne();
                    // A canceled drive writes no statistics row and ends the loop.
                    if (_cancel) break;
                    // Deleting by drive before inserting keeps at most one row per drive, and that
                    // row holds the latest finish time.
                    var where = new Dictionary<string, string> { { DefragmenterStatisticsTableColumn.Drive.ToString(), drive.Drive.ToString() } };
                    DatabaseService.Delete(DefragmenterStatisticsTable.Name, where);
                    where[DefragmenterStatisticsTableColumn.LastDefragmentation.ToString()] = TableHelper.FromDateTime(DateTime.Now);
                    DatabaseService.Insert(DefragmenterStatisticsTable.Name, where);
                    // Jumps to the last stage so the drive shows as completed, even if fewer stage
                    // notices arrived.
                    drive.CurrentStageIndex = drive.OptimizationStages.Length - 1;
                }
                catch (Exception ex)
                {
                    // The error is only logged; the loop goes on with the next drive.
                    Log.Error(LogModule.Host, "Defragmenting " + drive.Drive + " failed: " + ex.Message);
                }
                finally
                {
                    // The DLL instance is shared by all drives of the run, so each drive's
                    // handlers are removed before the next drive adds its own.
                    _dll.OnFinished -= onFinished;
                    _dll.OnProgress -= onProgress;
                    _dll.OnNextStage -= onNextStage;
                }
            }
            // Clearing _dll under the lock ends the Busy state, so a new Start can now succeed.
            lock (_lock) _dll = null;
        }

        public DefaultResponse Cancel(CancelDefragmenterArgs args)
        {
            // Set before taking the lock so that Run, which checks the flag without the lock, sees
            // it as early as possible.
            _cancel = true;
            lock (_lock)
            {
                try { _dll?.Stop(); }
                catch (Exception ex) { Log.Warning(LogModule.Host, "Stopping the defragmenter: " + ex.Message); }
                foreach (var drive in _drives) drive.CurrentStageIndex = 0; // index 0 means canceled
            }
            // Releasing the wait lets Run reach its _cancel check, even if the DLL never calls
            // OnFinished after Stop.
            _finished?.Set();
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// An empty filter selects every row; each row is converted column by column with
        /// TableHelper.
        /// </summary>
        public DefragmenterGetStatisticsResponse GetStatistics() => new DefragmenterGetStatisticsResponse
        {
            Response = EResponse.Success,
            Drives = DatabaseService.Select(DefragmenterStatisticsTable.Name, new Dictionary<string, string>()).Select(r => new DefragmenterGetStatisticsResponseItem
            {
                Id = TableHelper.ToLong(r[DefragmenterStatisticsTableColumn.Id.ToString()]),
                Drive = r[DefragmenterStatisticsTableColumn.Drive.ToString()],
                LastDefragmentation = TableHelper.ToDateTime(r[DefragmenterStatisticsTableColumn.LastDefragmentation.ToString()]),
            }).ToList(),
        };

        /// <summary>TRIM runs through Windows' own defrag.exe ("/L" retrims a volume).</summary>
        public DefaultResponse RunWinDefragTrim(TrimDefragmenterArgs args)
        {
            try
            {
                // For Drive "D" the arguments are "D: /L"; the tool runs without a shell or
                // window.
                using (var process = Process.Start(new ProcessStartInfo("defrag.exe", args.Drive + ": /L") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    // Blocks the caller until defrag.exe exits; there is no timeout.
                    process.WaitForExit();
                    // Only exit code 0 counts as Success; any other code is returned as Error
                    // without details.
                    return new DefaultResponse { Response = process.ExitCode == 0 ? EResponse.Success : EResponse.Error };
                }
            }
            catch (Exception ex)
            {
                // Failures to start the process land here and are turned into an Error response.
                Log.Error(LogModule.Host, "TRIM of " + args.Drive + " failed: " + ex.Message);
                return new DefaultResponse { Response = EResponse.Error };
            }
        }
    }
}
