/*
 * Runs one file-shredding job at a time and exposes its progress for polling. Shred resets all
 * shared progress fields, notes the SSD drives among the input paths and starts _shredder. The
 * _shredder_On* handlers then update those fields as the job starts, progresses, fails on paths,
 * deletes items and finishes. GetStatus copies the fields into a response. When the job finishes,
 * a TRIM run is requested for each noted drive.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Microsoft.Practices.Unity;
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    partial class FileShredderService : HostBaseService
    {
        #region Imports directly, set in HostUnityConfig

        public IUnityContainer Container { get; set; }
        #endregion

        void _shredder_OnStart(long totalFileSizes)
        {
            _totalFileSizes = totalFileSizes;
        }

        /// <summary>
        /// Overwrites the snapshot each time, so GetStatus only ever shows the latest reported file
        /// and counters.
        /// </summary>
        void _shredder_OnProgress(string fileName, long currentFileSize, int passes, long remainingData)
        {
            _currentFileName = fileName;
            _currentFileSize = currentFileSize;
            _passes = passes;
            _remainingData = remainingData;
        }


        void _shredder_OnFinished(List<string> remainingPaths)
        {
            _remainingPaths.AddRange(remainingPaths);
            // Status becomes Finished before the TRIM calls below, so a poller can see Finished
            // while TRIM is still being requested.
            _status = EResponse.Finished;
            foreach (var letter in _trimDrives)
            {
                // The defragmenter service is resolved from the container for each drive in turn.
                var defragService = Container.Resolve<IDefragmenterServiceHost>();
                defragService.RunWinDefragTrim(
                    new TrimDefragmenterArgs()
                    {
                        Drive = letter
                    }
                );
            }
        }

        void _shredder_OnFailed(string path, DeletionErrors reason)
        {
            _errorPaths.Add(new FailedEntry() { path = path, Reason = reason });
            // The failed file's size is taken off the total only if the file still exists; a
            // missing path leaves the total unchanged.
            if(File.Exists(path))
               _totalFileSizes -= new FileInfo(path).Length;
        }

        void _shredder_OnDeleted(string path)
        {
            _deletedFilesAndFolders.Add(path);
        }


        public DefaultResponse Shred(FileShredderArgs args)
        {
            // Only one job at a time: while the shredder is busy, a new request gets Limited and
            // the current state is left untouched.
            if (_shredder.IsBusy())
            {
                return new DefaultResponse()
                {
                    Response = EResponse.Limited
                };
            }

            // Every progress field and list is reset before starting, so polling during the new
            // job never shows data from the previous one.
            _currentFileName = "";
            _isCanceled = false;
            _currentFileSize = 0;
            _passes = 0;
            _remainingData = 0;
            _totalFileSizes = 0;
            // Total passes is the length of the pass list of the selected deletion method.
            _totalPasses = DeletionMethodFactory.GetSelectedDeletionMethod(args.DeletionMethod).AllPasses.Length;
            _deletedFilesAndFolders.Clear();
            _errorPaths.Clear();
            _remainingPaths.Clear();
            // The SSD drives are collected from the input paths before shredding starts;
            // OnFinished later requests TRIM for each of them.
            _trimDrives = args.FileNames.SelectUniqueSSDDrives().ToList();
            // Start returns false when the job could not begin, which is reported as Failed.
            _status = _shredder.Start(args.DeletionMethod, args.FileNames, args.TrimSSD, args.ShredSSD, args.DeleteHiddenSystem) ?
                EResponse.InProgress : EResponse.Failed;

            return new DefaultResponse()
            {
                Response = _status
            };
        }

        public DefaultResponse Cancel()
        {
            if (!_shredder.IsBusy())
            {
                return new DefaultResponse()
                {
                    Response = EResponse.Failed
                };
            }
            _shredder.Cancel();
            // Only the cancel request and the flag are set here; _status keeps its value until the
            // finish handler sets it.
            _isCanceled = true;
            return new DefaultResponse()
            {
                Response = EResponse.Completed
            };
        }

        public ShredderResponse GetStatus()
        {
            ShredderResponse res = new ShredderResponse()
            {
                ProgressArgs =  new DeletionProgressEventArgs()
                {
                    CurrentFileName = _currentFileName,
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
            // Finished details are attached whenever the status is not InProgress, which covers
            // both Finished and Failed.
            if (_status != EResponse.InProgress)
            {
                res.FinishedArgs = new DeletionFinishedEventArgs()
                {
                    DeletedFilesAndFolders = _deletedFilesAndFolders,
                    ErrorPaths = _errorPaths,
                    RemainingPaths = _remainingPaths
                };
            }
            return res;
        }
    }

}
