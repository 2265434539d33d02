/*
 * Runs one file-shredding job at a time and lets callers poll its state. The constructor attaches
 * handlers to the shredder's events. Those handlers copy progress, deleted paths, failures and
 * leftover paths into fields, which Shred clears before it starts a new job. GetStatus builds a
 * snapshot from the same fields and adds the result lists once the status leaves WORKING. Cancel
 * sets a flag that the progress handler hands back to the shredder, and when a job finishes a TRIM
 * pass is requested for each SSD drive recorded at start.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using System.Linq;
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    internal class FileShredderService : HostBaseService, IFileShredderServiceHost
    {
        /// <summary>
        /// Created in the constructor with every handler below attached, so all state in this class
        /// describes this one instance's current or last job.
        /// </summary>
        private readonly IFileShredder _shredder;

        protected bool _isCanceled = false;
        protected long _totalFileSizes = 0;
        protected string _currentFileName = "";
        protected double _progressPromille = 0;
        protected long _currentFileSize = 0;
        protected int _passes = 0;
        protected long _remainingData = 0;
        protected int _totalPasses = 0;

        protected List<char> _trimDrives = new List<char>();
        protected List<string> _deletedFilesAndFolders = new List<string>();
        protected List<FailedEntry> _errorPaths = new List<FailedEntry>();
        protected List<string> _remainingPaths = new List<string>();
        /// <summary>
        /// Starts as OK, so calling GetStatus before any job has run already returns empty finished
        /// lists.
        /// </summary>
        protected EResponse _status = EResponse.OK;
        

        public FileShredderService() : base()
        {
            _shredder = new FileShredder();
            _shredder.OnDeleted += _shredder_OnDeleted;
            _shredder.OnFailed += _shredder_OnFailed;
            _shredder.OnFinished += _shredder_OnFinished;
            _shredder.OnProgress += _shredder_OnProgress;
            _shredder.OnFileProgress += _shredder_OnFileProgress;
            _shredder.OnStart += _shredder_OnStart;
        }

        private void _shredder_OnStart(long totalFileSizes)
        {
            _totalFileSizes = totalFileSizes;
        }

        /// <summary>
        /// The return value is the cancel flag, so a Cancel request also reaches the shredder on
        /// each progress report, in addition to its own Cancel call.
        /// </summary>
        private bool _shredder_OnProgress(string fileName, double promille)
        {
            _currentFileName = fileName;
            _progressPromille = promille;
            return _isCanceled;
        }

        private void _shredder_OnFileProgress(string fileName, long currentFileSize, int passes, long remainingData)
        {
            _currentFileName = fileName;
            _currentFileSize = currentFileSize;
            _passes = passes;
            _remainingData = remainingData;
        }

        private void _shredder_OnFinished(List<string> remainingPaths)
        {
            _remainingPaths.AddRange(remainingPaths);
            _status = EResponse.FINISHED;

            // The drive letters were chosen in Shred from the job's paths, and each one gets a
            // separate TRIM request through the defragmenter service resolved from Container.
            foreach(var driveLetter in _trimDrives)
            {
                Container.Resolve<IDefragmenterServiceHost>().RunWinDefragTrim(new TrimDefragmenterArgs { Drive = driveLetter });
            }
        }

        private void _shredder_OnFailed(string path, DeletionErrors reason)
        {
            _errorPaths.Add( new FailedEntry() { path = path, Reason = reason } );
            // Takes the failed file's size out of the total, so the reported total covers only
            // data still being shredded. A path that no longer exists, or a folder, leaves the
            // total unchanged.
            if(File.Exists(path))
                _totalFileSizes -= new System.IO.FileInfo(path).Length;
        }

        private void _shredder_OnDeleted(string path)
        {
            _deletedFilesAndFolders.Add(path);
        }

        [Dependency]
        public IUnityContainer Container { get; set; }

        public DefaultResponse Shred(FileShredderArgs args)
        {
            if (_shredder.IsBusy())
                return new DefaultResponse() { Response = EResponse.ALREADY_WORKING };

            _currentFileName = "";
            _isCanceled = false;
            _totalFileSizes = 0;
            _currentFileSize = 0;
            _passes = 0;
            _remainingData = 0;
            // An unknown deletion method yields null here, so the pass count falls back to 0
            // instead of throwing.
            _totalPasses = FileShredder.MethodFor(args.DeletionMethod)?.AllPasses.Length ?? 0;
            _deletedFilesAndFolders.Clear();
            _errorPaths.Clear();
            _remainingPaths.Clear();

            // Computed before Start so that the finished handler knows which drives to trim, even
            // if the job ends quickly.
            _trimDrives = DiskInfo.SelectUniqueSSDDrives(args.FileNames).ToList();

            // WORKING is reported only if Start accepts the job; otherwise the status becomes
            // ERROR. It is set before Start, so a job that finishes before Start returns keeps FINISHED.
            _status = EResponse.WORKING;
            var started = _shredder.Start(args.DeletionMethod, args.FileNames, args.TrimSSD, args.ShredSSD, args.DeleteHiddenSystem, args.SessionId);
            if (!started) _status = EResponse.ERROR;
            return new DefaultResponse() { Response = started ? EResponse.WORKING : EResponse.ERROR };
        }

        public DefaultResponse Cancel()
        {
            // Cancelling when no job is running reports ERROR and leaves the cancel flag
            // untouched.
            if (!_shredder.IsBusy())
                return new DefaultResponse() { Response = EResponse.ERROR };

            _shredder.Cancel();
            _isCanceled = true;

            return new DefaultResponse() { Response = EResponse.OK };
        }

        public ShredderResponse GetStatus()
        {
            var response = new ShredderResponse()
            {
                ProgressArgs = new DeletionProgressEventArgs()
                {
                    CurrentFileName = _currentFileName,
                    ProgressPromille = _progressPromille,
                    IsCanceled = _isCanceled,
                    CurrentFileSize = _currentFileSize,
                    Passes = _passes,
                    RemainingData = _remainingData,
                    TotalFileSizes = _totalFileSizes,
                    TotalPasses = _totalPasses
                },

                FinishedArgs = null,
                Response = _status
            };

            // The result lists are the live fields themselves, so they are attached only once the
            // status is no longer WORKING. With status OK or ERROR they hold whatever the last
            // reset or job left in them.
            if (_status != EResponse.WORKING)
            {
                response.FinishedArgs = new DeletionFinishedEventArgs()
                {
                    DeletedFilesAndFolders = _deletedFilesAndFolders,
                    ErrorPaths = _errorPaths,
                    RemainingPaths = _remainingPaths
                };
            }
            Log.Spam(LogModule.Host, String.Format("Progress: {0} / {1}", _totalFileSizes, _progressPromille));

            return response;
        }
    }
}
