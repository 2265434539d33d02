/*
 * Wraps a FileShredder and turns its events into status fields that clients poll. Shred resets all
 * per-job state, collects the SSD drives holding the files, sets InProgress and starts the
 * shredder. The event handlers then record progress and the deleted, failed and remaining paths.
 * OnFinished sets Finished and asks the defragmenter service, resolved from the container, to trim
 * each collected drive. GetStatus snapshots the progress fields and adds the result lists once the
 * status is no longer InProgress. Only one job runs at a time, because Shred returns Busy while
 * the shredder is busy.
 */
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrotia.Optimizer.Core.Host.Services
{
	internal class FileShredderService : HostBaseService, IFileShredderServiceHost
	{
		/// <summary>
		/// Created and subscribed once in the constructor, and used for every job for the life of
		/// the service.
		/// </summary>
		private readonly IFileShredder _shredder = null;

		[Dependency]
		public IUnityContainer Container { get; set; }

		protected string _currentFileName = "";

		protected bool _isCanceled = false;

		protected long _currentFileSize = 0;

		protected int _passes = 0;

		protected long _remainingData = 0;

		protected long _totalFileSizes = 0;

		protected int _totalPasses = 0;

		/// <summary>
		/// Filled by Shred when a job starts and read by OnFinished to decide which drives to trim.
		/// </summary>
		protected List<char> _trimDrives = new List<char>();

		protected List<string> _deletedFilesAndFolders = new List<string>();
		protected List<FailedEntry> _errorPaths = new List<FailedEntry>();
		protected List<string> _remainingPaths = new List<string>();
		protected EResponse _status = EResponse.Ok;

		public FileShredderService()
			: base()
		{
			_shredder = new FileShredder();
			_shredder.OnDeleted += _shredder_OnDeleted;
			_shredder.OnFailed += _shredder_OnFailed;
			_shredder.OnFinished += _shredder_OnFinished;
			_shredder.OnProgress += _shredder_OnProgress;
			_shredder.OnStart += _shredder_OnStart;
		}

		void _shredder_OnStart(long totalFileSizes)
		{
			// The job's total bytes as reported at start; _shredder_OnFailed lowers this value
			// later.
			_totalFileSizes = totalFileSizes;
		}

		void _shredder_OnProgress
		(string fileName, long fileSize, int passes, long remainingData)
		{
			_currentFileName = fileName;
			_currentFileSize = fileSize;
			_passes = passes;
			_remainingData = remainingData;
		}

		void _shredder_OnFinished(List<string> remainingPaths)
		{
			// Finished is set here whether or not the job was cancelled; cancellation is reported
			// separately through _isCanceled.
			this._remainingPaths.AddRange(remainingPaths);
			this._status = EResponse.Finished;
			// Every drive collected by Shred gets a trim request from the defragmenter service.
			foreach (char driveLetter in this._trimDrives)
			{
				this.Container.Resolve<IDefragmenterServiceHost>().RunWinDefragTrim(new TrimDefragmenterArgs()
					{
						Drive = driveLetter
					});
			}
		}

		void _shredder_OnFailed(string path, DeletionErrors reason)
		{
			this._errorPaths.Add(new FailedEntry()
				{
					path = path,
					Reason = reason
				});
			// For the failed errors subtract the the totalFileSizes from the original one:
			if (File.Exists(path))
			{
				this._totalFileSizes -= new FileInfo(path).Length;
			}
		}

		void _shredder_OnDeleted(string path)
		{
			this._deletedFilesAndFolders.Add(path);
		}

		public DefaultResponse Shred(FileShredderArgs args)
		{
			if (_shredder.IsBusy())
			{
				return new DefaultResponse()
					{
						Response = EResponse.Busy
					};
			}

			//reset the shredder status
			this._currentFileName = "";
			this._isCanceled = false;
			this._currentFileSize = 0;
			this._passes = 0;
			this._remainingData = 0;
			this._totalFileSizes = 0;
			// Taken from the pass count of the chosen deletion method, for progress reporting.
			this._totalPasses = DeletionMethodFactory.GetSelectedDeletionMethod(args.DeletionMethod).AllPasses.Length;
			this._deletedFilesAndFolders.Clear();
			this._errorPaths.Clear();
			this._remainingPaths.Clear();

			// Select the SSD drives the files are on.
			this._trimDrives = DiskInfo.SelectUniqueSSDDrives(args.FileNames).ToList();

			// The running status is set before Start, so a job that finishes before Start returns
			// keeps its finished status.
			this._status = EResponse.InProgress;
			bool result = _shredder.Start(args.DeletionMethod, args.FileNames, args.TrimSSD, args.ShredSSD, args.DeleteHiddenSystem);
			// A refused start is reported as Failed both in the stored status and in the returned
			// response.
			if (!result) this._status = EResponse.Failed;

			return new DefaultResponse() { Response = result ? EResponse.InProgress : EResponse.Failed };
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
			// Cancel is only accepted while a job is running; calling it when idle returns Failed.
			_isCanceled = true;
			return new DefaultResponse()
				{
					Response = EResponse.Ok
				};
		}


		public ShredderResponse GetStatus()
		{
			var response = new ShredderResponse
				{
					ProgressArgs = new DeletionProgressEventArgs()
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

			// The result lists are attached when the status is Finished or Failed, and also in the
			// initial Ok state before any job, when the lists are empty.
			if (_status != EResponse.InProgress)
			{
				response.FinishedArgs = new DeletionFinishedEventArgs()
					{
						DeletedFilesAndFolders = _deletedFilesAndFolders,
						ErrorPaths = _errorPaths,
						RemainingPaths = _remainingPaths
					};
			}
			return response;
		}
	}
}
