// The host services that Core.Host.Module registers and the first commit lacks, written from their
// contracts (047), their clients (046) and the same services of the Optimizer host (030).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Host.DigitalTraces;
using Dalrotia.PrivacyPal.Core.Host.PrivacyProfile;
using Dalrotia.PrivacyPal.Core.Service.FileShredder;
using Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;
using TaskFactory = Dalrotia.PrivacyPal.Core.CommonUtils.TaskFactory;

namespace Dalrotia.PrivacyPal.Core.Host.Services
{
    /// <summary>The pipe server of one service (after the Optimizer's): only the main pipe restarts after a client drops.</summary>
    public class HostCommunicationService : HostPipeServiceBase, IHostCommunicationService
    {
        /// <summary>
        /// Only a server whose pipe has exactly this name is restarted by the ConnectionLost
        /// handler. Every per-service pipe, named ServiceType-ClientProcessId, stays down after its
        /// client leaves.
        /// </summary>
        public const string MainPipeName = "PrivacyPalHostConnectionService";
        /// <summary>
        /// Guards _started and the stored pipe settings so that Start, Stop and the ConnectionLost
        /// restart never interleave. The handler's nested Start takes the lock again on the same
        /// thread, which Monitor allows because it is reentrant.
        /// </summary>
        private readonly object _startLock = new object();
        /// <summary>
        /// True between a successful Start and either Stop or a lost connection. While it is true,
        /// any further Start answers Fail.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Ensures the ConnectionLost handler is attached once per instance, even when Start runs
        /// again after a drop. Without it, each restart would add another handler, and a single
        /// drop would trigger several restarts.
        /// </summary>
        private bool _connectionLostHooked;

        /// <summary>
        /// Fails without touching the pipe when the server is already started or the name is null,
        /// empty or whitespace. Otherwise it records the name and parent, starts the base pipe
        /// server and answers Success with the base class's AccessToken.
        /// </summary>
        public DefaultResponse Start(CommunicationStartArgs args)
        {
            lock (_startLock)
            {
                if (_started || string.IsNullOrWhiteSpace(args.PipeName))
                    return new DefaultResponse { Response = EResponse.Fail };
                // Stored before the base Start so the server opens under this name and the restart
                // handler can reuse the same name, type and parent.
                PipeName = args.PipeName;
                ParentObject = args.ParentObject;
                ParentType = args.ParentType;
                if (!_connectionLostHooked)
                {
                    _connectionLostHooked = true;
                    // The flag is cleared first so that the nested Start passes its own
                    // already-started check.
                    ConnectionLost += (sender, eventArgs) =>
                    {
                        lock (_startLock)
                        {
                            _started = false;
                            // A per-service pipe never equals MainPipeName, so it stays closed
                            // until CreateService starts it again.
                            if (MainPipeName.Equals(PipeName))
                                Start(new CommunicationStartArgs { PipeName = PipeName, ParentType = ParentType, ParentObject = ParentObject });
                        }
                    };
                }
                ((IHostPipeService)this).Start();
                // Set only after the base Start returns. If that call throws, _started stays false
                // and a later Start may try again.
                _started = true;
                return new DefaultResponse { Response = EResponse.Success, Token = AccessToken };
            }
        }

        /// <summary>
        /// Returns false when nothing is running and true after stopping the base server. The
        /// ConnectionLost handler stays attached, so a later Start reuses it.
        /// </summary>
        public bool Stop()
        {
            lock (_startLock)
            {
                if (!_started)
                    return false;
                ((IHostPipeService)this).Stop();
                _started = false;
                return true;
            }
        }

        /// <summary>Only programs signed by the maker may connect: the client's process image must pass the publisher check.</summary>
        protected override bool ClientIsAllowedToConnect(NamedPipeServerStream serverStream)
        {
            // Any failure in the lookup, such as a process that has already exited or an
            // unreadable MainModule, lands in the catch and refuses the client.
            try
            {
                uint pid;
                // Asks Windows for the process id at the other end of the pipe. A false return
                // refuses the client before any process lookup.
                if (!GetNamedPipeClientProcessId(serverStream.SafePipeHandle.DangerousGetHandle(), out pid))
                    return false;
                // The pid is cast to int for Process.GetProcessById. The client's executable path
                // from MainModule.FileName goes to the signature check, and that result alone
                // decides whether the client may connect.
                return new DigitalTracesProcessBase().IsDalrotiaSignedClient(Process.GetProcessById((int)pid).MainModule.FileName);
            }
            catch (Exception e)
            {
                // No Windows pipe API (Mono): the client can't be identified, so it is refused.
                Log.Warning(LogModule.PrivacyPal, "Pipe client check failed on " + PipeName + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// SetLastError keeps the Win32 error code for Marshal.GetLastWin32Error, though only the
        /// boolean result is read here.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetNamedPipeClientProcessId(IntPtr pipe, out uint clientProcessId);
    }

    /// <summary>
    /// Opens per-service pipes for clients on request and runs its own pipe through the inherited
    /// HostCommunicationService.
    /// </summary>
    public class HostConnectionService : HostBaseService, IConnectionServiceHost
    {
        /// <summary>
        /// Filled by Unity property injection. CreateService resolves the requested service type
        /// from it.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>Starts the requested service's own pipe "ServiceType-ClientProcessId" and returns its name and token.</summary>
        public ConnectionCreateServiceResponse CreateService(ConnectionCreateServiceArgs args)
        {
            // ServiceType must be a full type name inside the assembly that holds DefaultResponse.
            // GetType returns null for a name it cannot find there.
            var type = typeof(DefaultResponse).Assembly.GetType(args.ServiceType);
            // The resolved object must derive from HostBaseService or the cast throws. Its own
            // HostCommunicationService carries the new pipe.
            var service = (HostBaseService)Container.Resolve(type);
            // For example, ServiceType "Some.Type" with ClientProcessId 4321 gives the pipe
            // "Some.Type-4321", so each client process gets its own pipe per service.
            var name = args.ServiceType + "-" + args.ClientProcessId;
            // The resolved service and its type are passed as the parent of the new pipe server.
            var started = service.HostCommunicationService.Start(new CommunicationStartArgs { PipeName = name, ParentObject = service, ParentType = type });
            // Any answer other than Ok from the pipe start becomes Error, with no pipe name and no
            // token.
            if (started.Response != EResponse.Ok)
                return new ConnectionCreateServiceResponse { Response = EResponse.Error };
            return new ConnectionCreateServiceResponse { PipeName = name, Response = EResponse.Ok, Token = started.Token };
        }

        /// <summary>
        /// Opens this service's own pipe under the given name. A null or empty name answers Error
        /// without touching the pipe.
        /// </summary>
        public DefaultResponse Start(ConnectionStartArgs args)
        {
            if (string.IsNullOrEmpty(args.PipeName))
                return new DefaultResponse { Response = EResponse.Error };
            // Here the parent type is the interface IConnectionServiceHost rather than the
            // concrete class.
            var started = HostCommunicationService.Start(new CommunicationStartArgs { PipeName = args.PipeName, ParentObject = this, ParentType = typeof(IConnectionServiceHost) });
            // The answer is a ConnectionCreateServiceResponse typed as DefaultResponse, so a
            // caller that casts it can read the pipe name and token.
            return started.Response != EResponse.Ok
                ? new ConnectionCreateServiceResponse { Response = EResponse.Error }
                : new ConnectionCreateServiceResponse { PipeName = args.PipeName, Response = EResponse.Ok, Token = started.Token };
        }

        public DefaultResponse Stop()
        {
            // Ok when the pipe was running and has now stopped. Error when it was not running.
            return new DefaultResponse { Response = HostCommunicationService.Stop() ? EResponse.Ok : EResponse.Error };
        }
    }

    public class HostErrorReportService : HostBaseService, IErrorReportServiceHost
    {
        /// <summary>
        /// One report store per service instance. CreateReport saves into it and SendReports sends
        /// from it.
        /// </summary>
        private readonly ErrorReport _reports = new ErrorReport("PrivacyPal");

        public DefaultResponse CreateReport(ErrorReportCreateArgs args)
        {
            try
            {
                // Any exception while saving is logged and turned into Error, so a failing report
                // never reaches the pipe caller as an exception.
                _reports.Save(args.Identifier, args.Details);
                return new DefaultResponse { Response = EResponse.Ok };
            }
            catch (Exception e)
            {
                Log.Error(LogModule.PrivacyPal, "Cannot save error report: " + e.Message);
                return new DefaultResponse { Response = EResponse.Error };
            }
        }

        public DefaultResponse SendReports()
        {
            // SendAll's boolean alone decides between Ok and Error. An exception thrown by SendAll
            // is not caught here.
            return new DefaultResponse { Response = _reports.SendAll(GlobalDefinitions.SentryDsn) ? EResponse.Ok : EResponse.Error };
        }
    }

    /// <summary>Encrypts and decrypts through ZipEncryption, one job at a time in the background: GetStatus answers
    /// InProgress with its percentage, then Finished, or Failed when no archive came out (ZipEncryption logs the
    /// engine's error and goes on) or the password does not open the archive.</summary>
    public class HostEncryptionToolService : HostBaseService, IEncryptionToolServiceHost
    {
        /// <summary>
        /// Makes the check-and-set of _status in Run atomic, so two requests cannot both pass the
        /// InProgress test and start jobs at once.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// The last started job, kept after it ends so GetStatus keeps reporting its PercentDone.
        /// It is volatile so polling threads see a newly stored job.
        /// </summary>
        private volatile ZipEncryption.Encryption _job;
        /// <summary>
        /// Starts at None, is InProgress while a job runs, then becomes Finished or Failed. Only
        /// the background task in Run moves it out of InProgress.
        /// </summary>
        private volatile EResponse _status = EResponse.None;
        /// <summary>
        /// Integrity-check state, separate from _status, so a check can run alongside an encrypt or
        /// decrypt job. _integrity is only meaningful once this reads Finished.
        /// </summary>
        private volatile EResponse _integrityStatus = EResponse.None;
        private volatile bool _integrity;

        /// <summary>
        /// Answers Busy while a job runs. Otherwise it stores the job, marks InProgress, starts
        /// work on a background task labelled by name and answers InProgress at once. The work
        /// returning true gives Finished; false or an exception gives Failed.
        /// </summary>
        private DefaultResponse Run(string name, ZipEncryption.Encryption job, Func<bool> work)
        {
            lock (_lock)
            {
                if (_status == EResponse.InProgress)
                    return new DefaultResponse { Response = EResponse.Busy };
                _job = job;
                _status = EResponse.InProgress;
            }
            // The lock is released before the task starts, because InProgress already turns other
            // callers away.
            TaskFactory.Start(name, () =>
            {
                var done = false;
                try
                {
                    done = work();
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.PrivacyPal, name + " failed: " + e.Message);
                }
                // Written outside the lock. volatile makes the final state visible to GetStatus on
                // other threads.
                _status = done ? EResponse.Finished : EResponse.Failed;
            });
            return new DefaultResponse { Response = EResponse.InProgress };
        }

        public DefaultResponse EncryptItems(EncryptionToolEncryptionArgs args)
        {
            // The tool's encryption type is cast through int to the 7-Zip method, so both enums
            // must keep matching numeric values.
            var job = new ZipEncryption.Encryption { EncryptionMethod = (SevenZip.ZipEncryptionMethod)(int)args.EncryptionType, DeleteSource = args.DeleteSource };
            return Run("EncryptItems", job, () =>
            {
                // A null name, hint or password becomes an empty string. The input list is copied,
                // and the destination is passed as given.
                job.CompressFiles(args.InputItems.ToList(), args.OutputFileName ?? string.Empty, args.OutputDestination, args.Hint ?? string.Empty, args.Password ?? string.Empty);
                // The archive path is OutputDirectory and OutputName joined by plain string
                // concatenation, with no separator added.
                var archive = job.OutputDirectory + job.OutputName;
                // Success needs an archive that exists and is not empty, plus a passing password
                // test when CheckIntegrity is asked. A zero-byte file therefore ends as Failed.
                return File.Exists(archive) && new FileInfo(archive).Length > 0 && (!args.CheckIntegrity || job.CheckIntegrity(archive, args.Password ?? string.Empty));
            });
        }

        public DefaultResponse DecryptItems(EncryptionToolDecryptionArgs args)
        {
            // A fresh job per decryption, so Cancel and PercentDone refer to this run.
            var job = new ZipEncryption.Encryption();
            return Run("DecryptItems", job, () =>
            {
                // Only the first input is tested with the password, and a failing test ends the
                // job as Failed before anything is extracted. An empty InputItems throws inside
                // the work, which is caught and also ends as Failed.
                if (!job.CheckIntegrity(args.InputItems[0], args.Password ?? string.Empty))
                    return false;
                // Returns true after extraction without looking at what DecompressFiles did, so
                // the passed password test is what yields Finished.
                job.DecompressFiles(args.InputItems.ToList(), args.OutputDestination, args.Password ?? string.Empty);
                return true;
            });
        }

        /// <summary>
        /// Does not go through Run's Busy gate. A new check may start while an earlier one runs,
        /// and whichever ends last sets the values read by GetIntegrityStatus.
        /// </summary>
        public EncryptionIntegrityResponse CheckIntegrity(EncryptionToolIntegrityArgs args)
        {
            // Set before the task starts, so a poll right after this call never sees the previous
            // Finished.
            _integrityStatus = EResponse.InProgress;
            TaskFactory.Start("CheckIntegrity", () =>
            {
                try
                {
                    // Written before the status turns Finished, so a poller that sees Finished
                    // reads this run's result.
                    _integrity = new ZipEncryption.Encryption().CheckIntegrity(args.InputItem, args.Password ?? string.Empty);
                    _integrityStatus = EResponse.Finished;
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.PrivacyPal, "CheckIntegrity failed: " + e.Message);
                    _integrityStatus = EResponse.Failed;
                }
            });
            return new EncryptionIntegrityResponse { Response = EResponse.InProgress };
        }

        /// <summary>
        /// Reads the hint synchronously. Any exception is logged and answered Failed with no hint.
        /// </summary>
        public EncryptionHintResponse GetPasswordHint(EncryptionToolHintArgs args)
        {
            try
            {
                return new EncryptionHintResponse { Hint = new ZipEncryption.Encryption().GetHint(args.InputItem), Response = EResponse.Ok };
            }
            catch (Exception e)
            {
                Log.Error(LogModule.PrivacyPal, "GetPasswordHint failed: " + e.Message);
                return new EncryptionHintResponse { Response = EResponse.Failed };
            }
        }

        /// <summary>
        /// Answers Failed when no job is in progress. Otherwise it asks the current job to cancel
        /// and answers Ok at once, leaving the background task to set the final status.
        /// </summary>
        public DefaultResponse Cancel()
        {
            if (_status != EResponse.InProgress)
                return new DefaultResponse { Response = EResponse.Failed };
            _job.Cancel();
            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Progress comes from the last job even after it ended, and is 0 before any job.
        /// PercentDone is cast to byte.
        /// </summary>
        public EncryptionStatusResponse GetStatus() => new EncryptionStatusResponse { Response = _status, Progress = (byte)(_job?.PercentDone ?? 0) };

        /// <summary>
        /// Before any check this reads None with Integrity false. Integrity is only meaningful when
        /// Response is Finished.
        /// </summary>
        public EncryptionIntegrityResponse GetIntegrityStatus() => new EncryptionIntegrityResponse { Response = _integrityStatus, Integrity = _integrity };
    }

    /// <summary>After the Optimizer's FileShredderService: one run at a time, polled through GetStatus.</summary>
    public class HostFileShredderService : HostBaseService, IFileShredderServiceHost
    {
        /// <summary>
        /// One shredder per service instance. The event handlers hooked in the constructor fill the
        /// fields that GetStatus reports.
        /// </summary>
        private readonly IFileShredder _shredder = new FileShredder();
        /// <summary>
        /// Progress snapshot written by the shredder's callbacks and read by GetStatus without
        /// locking. Shred resets all of it before each run.
        /// </summary>
        private string _currentFileName = "";
        private bool _isCanceled;
        private long _currentFileSize, _remainingData, _totalFileSizes;
        private int _passes, _totalPasses;
        /// <summary>
        /// Upper-case drive letters to retrim once the run has finished.
        /// </summary>
        private List<char> _trimDrives = new List<char>();
        /// <summary>
        /// The result lists are reused across runs and handed out by reference in GetStatus, so the
        /// next Shred clears a list a caller still holds.
        /// </summary>
        private readonly List<string> _deleted = new List<string>();
        private readonly List<FailedEntry> _errorPaths = new List<FailedEntry>();
        private readonly List<string> _remainingPaths = new List<string>();
        /// <summary>
        /// Ok means no run has started yet. GetStatus adds the result lists whenever this is not
        /// InProgress.
        /// </summary>
        private EResponse _status = EResponse.Ok;

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Hooks the shredder's callbacks once, so every later run reports through the same fields.
        /// </summary>
        public HostFileShredderService()
        {
            _shredder.OnStart += total => _totalFileSizes = total;
            _shredder.OnProgress += (file, size, passes, remaining) => { _currentFileName = file; _currentFileSize = size; _passes = passes; _remainingData = remaining; };
            _shredder.OnDeleted += path => _deleted.Add(path);
            _shredder.OnFailed += (path, reason) => _errorPaths.Add(new FailedEntry { path = path, Reason = reason });
            // Keeps the remaining paths and sets Finished before the trims run. A poll can
            // therefore see Finished while defrag still runs for each drive in turn on the
            // callback's thread.
            _shredder.OnFinished += remaining =>
            {
                _remainingPaths.AddRange(remaining);
                _status = EResponse.Finished;
                foreach (var drive in _trimDrives)
                    Container.Resolve<IDefragmenterServiceHost>().RunWinDefragTrim(new TrimDefragmenterArgs { Drive = drive });
            };
        }

        public DefaultResponse Shred(FileShredderArgs args)
        {
            // Answers Busy when a run is still going, and resets nothing, so the running job's
            // progress stays readable.
            if (_shredder.IsBusy())
                return new DefaultResponse { Response = EResponse.Busy };
            _currentFileName = "";
            _isCanceled = false;
            _currentFileSize = _remainingData = _totalFileSizes = 0;
            _passes = 0;
            // Taken from the method's pass count, or 0 when MethodFor finds no method.
            _totalPasses = FileShredder.MethodFor(args.DeletionMethod)?.MethodPasses ?? 0;
            _deleted.Clear();
            _errorPaths.Clear();
            _remainingPaths.Clear();
            // Trim runs afterwards on the drives of the shredded files when asked to.
            _trimDrives = args.TrimSSD ? args.FileNames.Where(f => Path.IsPathRooted(f) && f.Length > 1 && f[1] == ':').Select(f => char.ToUpper(f[0])).Distinct().ToList() : new List<char>();
            // For the drive list above, "c:\a.txt" and "C:\b" both give just 'C'. A UNC path such
            // as "\\server\share\x" or a relative path has no drive letter and adds none.
            _status = EResponse.InProgress;
            var started = _shredder.Start(args.DeletionMethod, args.FileNames, args.TrimSSD, args.ShredSSD, args.DeleteHiddenSystem);
            // InProgress is set before Start because OnFinished may set Finished. A false return
            // from Start overrides the status with Failed.
            if (!started)
                _status = EResponse.Failed;
            return new DefaultResponse { Response = _status };
        }

        /// <summary>
        /// Answers Failed when no run is busy. Otherwise it asks the shredder to cancel and records
        /// the cancel for GetStatus.
        /// </summary>
        public DefaultResponse Cancel()
        {
            if (!_shredder.IsBusy())
                return new DefaultResponse { Response = EResponse.Failed };
            _shredder.Cancel();
            _isCanceled = true;
            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Progress is always included. Results are added once the status is not InProgress: after
        /// a finish, after a failed start, and before the first run, when they are empty lists.
        /// </summary>
        public ShredderResponse GetStatus()
        {
            var response = new ShredderResponse
            {
                ProgressArgs = new DeletionProgressEventArgs
                {
                    CurrentFileName = _currentFileName, IsCanceled = _isCanceled, CurrentFileSize = _currentFileSize, Passes = _passes,
                    RemainingData = _remainingData, TotalFileSizes = _totalFileSizes, TotalPasses = _totalPasses
                },
                Response = _status
            };
            if (_status != EResponse.InProgress)
                response.FinishedArgs = new DeletionFinishedEventArgs { DeletedFilesAndFolders = _deleted, ErrorPaths = _errorPaths, RemainingPaths = _remainingPaths };
            return response;
        }
    }

    /// <summary>
    /// Applies the privacy profile's rules (RuleLoader) for a user. Check, Apply and ReapplyCurrentProfile run in the
    /// background and answer Pending; GetStatus answers InProgress until they end. The chosen level is kept in the
    /// Profile/SelectedLevel setting, and a first apply marks the statistics' PrivacyLevelApplied row.
    /// </summary>
    public class HostPrivacyProfileService : HostBaseService, IPrivacyProfileServiceHost
    {
        /// <summary>
        /// Guards only the _busy check-and-set. The loader itself is locked separately, on its own
        /// object.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Created on first use through Loader, by which time Unity has injected Container.
        /// </summary>
        private RuleLoader _loader;
        /// <summary>
        /// True while a background job runs. GetRules and Synchronize answer Busy and
        /// GetCurrentLevel answers InProgress while it is set.
        /// </summary>
        private volatile bool _busy;
        /// <summary>
        /// Count from the last ApplyLevel, reported by GetStatus.
        /// </summary>
        private int _rulesApplied;
        /// <summary>
        /// The SID stored by the last Check. It is empty until Check runs, or when the user name
        /// yields no SID.
        /// </summary>
        private string _sid = "";

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Every use of the loader below locks on this same object, so jobs and direct calls never
        /// read rules at the same time.
        /// </summary>
        private RuleLoader Loader => _loader ?? (_loader = new RuleLoader { Container = Container });

        /// <summary>
        /// Answers Busy while a job runs. Otherwise it runs the job on a background task under the
        /// loader lock and answers Pending at once. _busy is cleared in finally, so a job that
        /// throws still frees the service.
        /// </summary>
        private DefaultResponse Run(string name, Action job)
        {
            lock (_lock)
            {
                if (_busy)
                    return new DefaultResponse { Response = EResponse.Busy };
                _busy = true;
            }
            TaskFactory.Start(name, () =>
            {
                try
                {
                    // Locking the loader serialises the job with GetRules, Synchronize and
                    // GetCurrentLevel, which lock it too.
                    lock (Loader) job();
                }
                finally
                {
                    _busy = false;
                }
            });
            return new DefaultResponse { Response = EResponse.Pending };
        }

        public DefaultResponse Check(PrivacyProfileCheckArgs args)
        {
            // The SID is looked up on the calling thread, and null becomes empty. The job then
            // stores it for every later reload.
            var sid = Container.Resolve<IRegistryBackend>().GetSidByUserName(args.UserName) ?? "";
            return Run("CheckPrivacyProfile", () => { _sid = sid; Loader.UpdateForUser(sid); });
        }

        public DefaultResponse Apply(PrivacyProfileApplyArgs args) => Run("ApplyPrivacyProfile", () =>
        {
            // For Light and Standard, each rule's new state is first set from that level's
            // definition. Other levels keep the new states set earlier, for example by
            // Synchronize.
            if (args.Level == PrivacyLevel.Light || args.Level == PrivacyLevel.Standard)
                foreach (var tuning in Loader.Tuning())
                    tuning.IsEnabledNew = tuning.IsEnabled(args.Level);
            // Current and Questionaire are applied and stored as Custom.
            ApplyLevel(args.Level == PrivacyLevel.Current || args.Level == PrivacyLevel.Questionaire ? PrivacyLevel.Custom : args.Level);
        });

        public DefaultResponse ReapplyCurrentProfile() => Run("ReapplyPrivacyProfile", () =>
        {
            // Reapplies the stored level, or Standard when it is unset or unreadable.
            var level = SelectedLevel();
            foreach (var tuning in Loader.Tuning())
                tuning.IsEnabledNew = tuning.IsEnabled(level);
            ApplyLevel(level);
        });

        /// <summary>
        /// Reloads the rules for the stored SID, applies each one, counts those now enabled, stores
        /// the level and marks the first apply in the statistics.
        /// </summary>
        private void ApplyLevel(PrivacyLevel level)
        {
            Loader.UpdateForUser(_sid);
            _rulesApplied = 0;
            foreach (var tuning in Loader.Tuning())
            {
                // Custom is applied to each rule as Manual. Every other level passes through
                // unchanged.
                tuning.Apply(level == PrivacyLevel.Custom ? PrivacyLevel.Manual : level);
                // Reads each rule's state after its Apply, so the count is the rules that are on
                // after this pass, not how many changed.
                if (tuning.IsEnabled(PrivacyLevel.Current))
                    _rulesApplied++;
            }
            // Stores the level as passed, so SelectedLevel later reads back Custom, not Manual.
            Container.Resolve<ISettingsServiceHost>().SetValue(new SettingsSetArgs { Section = SettingsSections.Profile, Key = ProfileKeys.SelectedLevel, Value = level.ToString() });
            var db = Container.Resolve<Optimizer.Infrastructure.Database.IDatabaseService>();
            var row = new Dictionary<string, string> { { Database.StatisticsTableColumn.Key.ToString(), "PrivacyLevelApplied" } };
            // Only the first apply inserts the row with the current time. Later applies leave that
            // first time as it is.
            if (!db.Select("Statistics", row).Any())
                db.Insert("Statistics", new Dictionary<string, string>(row) { { Database.StatisticsTableColumn.Value.ToString(), Database.TableHelper.FromDateTime(DateTime.Now) } });
        }

        private PrivacyLevel SelectedLevel()
        {
            // Standard is both the default for a missing key and the fallback when the stored text
            // does not parse as a PrivacyLevel.
            var value = Container.Resolve<ISettingsServiceHost>().GetValue(new SettingsGetArgs { Section = SettingsSections.Profile, Key = ProfileKeys.SelectedLevel, Default = PrivacyLevel.Standard.ToString() }).Value;
            PrivacyLevel level;
            return Enum.TryParse(value, out level) ? level : PrivacyLevel.Standard;
        }

        /// <summary>
        /// Reads Ok whenever no job runs, including after a job that threw, because _busy is
        /// cleared in finally.
        /// </summary>
        public PrivacyGetStatusResponse GetStatus() => new PrivacyGetStatusResponse { Response = _busy ? EResponse.InProgress : EResponse.Ok, RulesApplied = _rulesApplied };

        /// <summary>
        /// Answers Busy while a job runs. Otherwise it reloads the rules for the stored SID under
        /// the loader lock before picking them.
        /// </summary>
        public PrivacyRulesResponse GetRules(PrivacyProfileGetArgs args)
        {
            if (_busy)
                return new PrivacyRulesResponse { Response = EResponse.Busy };
            lock (Loader)
            {
                Loader.UpdateForUser(_sid);
                // Statistics is every rule, the questionnaire's EverySession one rule per common option; a category holding no rules of its own fails.
                var tuning = args.Category == PrivacyProfileCategory.Statistics ? Loader.Tuning()
                    : args.Category == PrivacyProfileCategory.EverySession && args.Level == PrivacyLevel.Questionaire ? Loader.Tuning().Where(t => t.CommonOptionId != "").GroupBy(t => t.CommonOptionId).Select(g => g.First())
                    : args.Category == PrivacyProfileCategory.Dettaglis ? new List<TuningData>() : Loader.Tuning(args.Category);
                // IsEnabled shows the state on the system for None, the Manual state for
                // Questionaire, and otherwise the requested level's state.
                var rules = tuning.Select(t => new PrivacyProfileRule
                {
                    Id = t.Id, Category = t.Category, SubCategory = t.SubCategory, IsSafe = t.IsEnabled(PrivacyLevel.Standard), // TuningData.IsSafe reads Suggested/Relaxed, levels RuleLoader no longer fills
                    CommonOptionId = t.CommonOptionId, OsVersions = t.OsVersions,
                    IsEnabled = t.IsEnabled(args.Level == PrivacyLevel.None ? PrivacyLevel.Current : args.Level == PrivacyLevel.Questionaire ? PrivacyLevel.Manual : args.Level)
                }).ToList();
                // An empty rule list answers Failed, but still carries the empty list and the
                // category's subcategories.
                return new PrivacyRulesResponse { Response = rules.Any() ? EResponse.Ok : EResponse.Failed, Rules = rules, SubCategories = Loader.SubCategories(args.Category) };
            }
        }

        /// <summary>CurrentChanged sets one rule (Id), or with no Id the rules of the common option or else every rule of the category, as the user chose;
        /// any other level takes that level's state for every rule of the category.</summary>
        public DefaultResponse Synchronize(PrivacyProfileSynchArgs args)
        {
            // Answers Busy while a job runs. This method changes only IsEnabledNew on the freshly
            // reloaded rules.
            if (_busy)
                return new DefaultResponse { Response = EResponse.Busy };
            lock (Loader)
            {
                Loader.UpdateForUser(_sid);
                try
                {
                    // None, All and EverySession all work on the Dettaglis rules.
                    foreach (var tuning in Loader.Tuning(args.Category == PrivacyProfileCategory.None || args.Category == PrivacyProfileCategory.All || args.Category == PrivacyProfileCategory.EverySession ? PrivacyProfileCategory.Dettaglis : args.Category))
                    {
                        // Any level other than CurrentChanged copies that level's state into every
                        // rule. With CurrentChanged, Id 7 sets rule 7; Id 0 with a CommonOptionId
                        // sets every rule of that option; Id 0 with no option sets every rule of
                        // the category.
                        if (args.Level != PrivacyLevel.CurrentChanged)
                            tuning.IsEnabledNew = tuning.IsEnabled(args.Level);
                        else if (tuning.Id == args.Id || args.Id == 0 && (string.IsNullOrEmpty(args.CommonOptionId) || tuning.CommonOptionId == args.CommonOptionId))
                            tuning.IsEnabledNew = args.IsEnabled;
                    }
                }
                catch (KeyNotFoundException)
                {
                    // A rule without an entry for the requested level makes the whole call
                    // Invalid. Rules changed before that one keep their new state.
                    return new DefaultResponse { Response = EResponse.Invalid };
                }
            }
            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>Broken rules: enabled in the selected level but not on the system now.</summary>
        public PrivacyProfileResponse GetCurrentLevel()
        {
            // Answers InProgress rather than Busy while a job runs.
            if (_busy)
                return new PrivacyProfileResponse { Response = EResponse.InProgress };
            lock (Loader)
            {
                Loader.UpdateForUser(_sid);
                var level = SelectedLevel();
                var tuning = Loader.Tuning();
                // A rule with no entry for the selected level counts as outside it rather than
                // failing the call.
                Func<TuningData, bool> inLevel = t => { try { return t.IsEnabled(level); } catch (KeyNotFoundException) { return false; } };
                // For example, with 40 rules where 25 are in the selected level and 3 of those are
                // off on the system, BrokenRulesCount is 3 and TotalRulesCount is 40.
                return new PrivacyProfileResponse
                {
                    Response = EResponse.Ok,
                    Profile = level,
                    TotalRulesCount = tuning.Count,
                    BrokenRulesCount = tuning.Count(t => inLevel(t) && !t.IsEnabled(PrivacyLevel.Current)),
                    StandardRulesCount = Loader.StandardRulesCount,
                    EnabledStandardRulesCount = tuning.Count(t => t.IsEnabled(PrivacyLevel.Standard) && t.IsEnabled(PrivacyLevel.Current))
                };
            }
        }
    }

    /// <summary>Hands each request to the result items of the cleaner that the arguments name.</summary>
    public class HostCleanerItemsService : HostBaseService, ICleanerItemsServiceHost
    {
        /// <summary>
        /// One items object per cleaner, created on first request and then reused, so later calls
        /// for the same cleaner reach the same object and whatever it holds.
        /// </summary>
        private readonly Dictionary<MasterScannerScanner, DigitalTracesItemsBase> _items = new Dictionary<MasterScannerScanner, DigitalTracesItemsBase>();

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// The lock makes the lookup and creation atomic, so two first requests for one cleaner
        /// receive the same object.
        /// </summary>
        private ICleanerItemsServiceBase For(MasterScannerScanner cleaner)
        {
            lock (_items)
            {
                DigitalTracesItemsBase items;
                if (_items.TryGetValue(cleaner, out items))
                    return items;
                switch (cleaner)
                {
                    case MasterScannerScanner.BrowserCache: items = Container.Resolve<DigitalTracesItemsBrowserCache>(); break;
                    case MasterScannerScanner.BrowserCookies: items = Container.Resolve<DigitalTracesItemsBrowserCookies>(); break;
                    case MasterScannerScanner.BrowserHistory: items = Container.Resolve<DigitalTracesItemsBrowserHistory>(); break;
                    case MasterScannerScanner.BrowserSessionInput: items = Container.Resolve<DigitalTracesItemsSessionInput>(); break;
                    case MasterScannerScanner.ChatLogs: items = Container.Resolve<DigitalTracesItemsChatLogs>(); break;
                    // Any cleaner without its own case gets the application usage items, cached
                    // under that cleaner's own key.
                    default: items = Container.Resolve<DigitalTracesItemsApplicationUsage>(); break;
                }
                return _items[cleaner] = items;
            }
        }

        /// <summary>
        /// Each call picks the items object by args.Cleaner and forwards the arguments unchanged,
        /// so each Query call and its matching Get call land on the same object.
        /// </summary>
        public HasCategoriesResponse HasCategories(CleanerHasCategoriesArgs args) => For(args.Cleaner).HasCategories(args);
        public DefaultResponse QueryResultCategories(CleanerQueryCategoriesArgs args) => For(args.Cleaner).QueryResultCategories(args);
        public CleanerCategoriesResponse GetResultCategories(CleanerGetResultsArgs args) => For(args.Cleaner).GetResultCategories(args);
        public DefaultResponse QueryResultItems(CleanerCategoryArgs args) => For(args.Cleaner).QueryResultItems(args);
        public CleanerItemsResponse GetResultItems(CleanerGetResultItemsArgs args) => For(args.Cleaner).GetResultItems(args);
        public DefaultResponse CheckResultCategory(CleanerCategoryCheckArgs args) => For(args.Cleaner).CheckResultCategory(args);
        public DefaultResponse CheckAllResultCategories(CleanerCategoryCheckAllArgs args) => For(args.Cleaner).CheckAllResultCategories(args);
        public DefaultResponse CheckResultItem(CleanerItemCheckArgs args) => For(args.Cleaner).CheckResultItem(args);
        public DefaultResponse CheckAllResultItems(CleanerItemCheckAllArgs args) => For(args.Cleaner).CheckAllResultItems(args);
        public DefaultResponse QueryItemsSummary(CleanerGetResultItemsArgs args) => For(args.Cleaner).QueryItemsSummary(args);
        public CleanerItemsSummaryResponse GetItemsSummary(CleanerGetResultsArgs args) => For(args.Cleaner).GetItemsSummary(args);
        public DefaultResponse ResetAllItemsToDefault(CleanerItemCheckAllArgs args) => For(args.Cleaner).ResetAllItemsToDefault(args);
    }

    /// <summary>The applications whose traces the chosen scanners clean, with the processes that hold them open.</summary>
    public class HostDigitalTracesAppsInfoService : HostBaseService, IDigitalTracesAppsInfoServiceHost
    {
        /// <summary>
        /// Each browser entry lists the process names to look for; Edge has two.
        /// </summary>
        private static readonly AppInfo[] Browsers =
        {
            new AppInfo { Name = "Chrome", Processes = new List<string> { "chrome" } },
            new AppInfo { Name = "Firefox", Processes = new List<string> { "firefox" } },
            new AppInfo { Name = "Edge", Processes = new List<string> { "msedge", "MicrosoftEdge" } },
            new AppInfo { Name = "InternetExplorer", Processes = new List<string> { "iexplore" } },
            new AppInfo { Name = "Opera", Processes = new List<string> { "opera" } }
        };

        public AppsInfoResponse GetApplications(SelectedScannerArgs args)
        {
            var apps = new List<AppInfo>();
            // A null scanner list behaves as empty and answers Ok with no apps.
            var scanners = args.Scanners ?? new List<MasterScannerScanner>();
            // Relies on enum order: any scanner valued up to BrowserSessionInput counts as a
            // browser scanner and adds all five browsers, once in total.
            if (scanners.Any(s => s <= MasterScannerScanner.BrowserSessionInput))
                apps.AddRange(Browsers);
            if (scanners.Contains(MasterScannerScanner.ChatLogs))
                apps.Add(new AppInfo { Name = "Skype", Processes = new List<string> { "skype" } });
            return new AppsInfoResponse { Response = EResponse.Ok, Apps = apps };
        }
    }

    /// <summary>Runs Windows' own defrag with /L (retrim) on the drive.</summary>
    public class HostDefragmenterService : HostBaseService, IDefragmenterServiceHost
    {
        /// <summary>
        /// Runs defrag.exe from the system directory with arguments such as "C: /L" and blocks
        /// until it exits. Exit code 0 gives Ok; any other code, or a failure to start, gives
        /// Error.
        /// </summary>
        public DefaultResponse RunWinDefragTrim(TrimDefragmenterArgs args)
        {
            try
            {
                // UseShellExecute false starts the program directly, and CreateNoWindow keeps its
                // console window hidden.
                using (var process = Process.Start(new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "defrag.exe"), args.Drive + ": /L") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    return new DefaultResponse { Response = process.ExitCode == 0 ? EResponse.Ok : EResponse.Error };
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.PrivacyPal, "Trim of drive " + args.Drive + " failed: " + e.Message);
                return new DefaultResponse { Response = EResponse.Error };
            }
        }
    }
}
