/*
 * Wraps an IPartitionShredder so clients can start a partition wipe or a physical-disk query and
 * then poll for results. Shredder events update shared fields: progress, per-partition successes
 * and failures, remaining partitions and the disk list. _status is shared by both operations, and
 * GetStatus uses it together with _queryDisks to decide whether to return disk results or finish
 * results. Shred resets the per-run lists, and Cancel sets a flag that the progress callback hands
 * back to the shredder.
 */
using System;
using System.Collections.Generic;

using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Services.Interface.Response;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	public class PartitionShredderService : HostBaseService, IPartitionShredderServiceHost
	{
		private readonly IPartitionShredder _shredder;
		/// <summary>
		/// These result lists are handed out by GetStatus as the same instances, so a new Shred
		/// clears what an earlier response refers to.
		/// </summary>
		private readonly List<string> _processedPartitions = new List<string>();
		private readonly List<FailedEntry> _errorPartitions = new List<FailedEntry>();
		private readonly List<string> _remainingPartitions = new List<string>();
		/// <summary>
		/// Last progress value in thousandths, as passed by the shredder.
		/// </summary>
		private double _promille;
		private bool _isCanceled;
		private string _currentPartition = "";
		private List<string> _disks = new List<string>();
		/// <summary>
		/// Set by QueryPhysicalDisks and cleared by the first GetStatus that delivers the disk
		/// list.
		/// </summary>
		private bool _queryDisks;
		/// <summary>
		/// Shared by shredding and disk queries: FunctionStillRunning while either runs, Complete
		/// when finished, and Error if Start refused.
		/// </summary>
		private EResponse _status = EResponse.Ok;

		public PartitionShredderService()
		{
			_shredder = new PartitionShredder();
			// Handlers are attached once for the life of the service, so every run reports into
			// the same fields.
			_shredder.OnDeleted += ShredderOnDeleted;
			_shredder.OnFailed += ShredderOnFailed;
			_shredder.OnFinished += ShredderOnFinished;
			_shredder.OnProgress += ShredderOnProgress;
			_shredder.OnStart += ShredderOnStart;
		}

		private void ShredderOnStart(long totalSizes)
		{
			Log.Verbose(LogModule.SystemTrace, string.Format("ShredderOnStart {0}", totalSizes));
		}

		private bool ShredderOnProgress(string partition, double promille)
		{
			_currentPartition = partition;
			_promille = promille;

			// Returning the cancel flag on each progress report is how a Cancel request reaches
			// the running shred.
			return _isCanceled;
		}

		private void ShredderOnDeleted(string partition)
		{
			Log.Verbose(LogModule.SystemTrace, "ShredderOnDeleted " + partition);

			_processedPartitions.Add(partition);
		}

		private void ShredderOnFailed(string partition, DeletionErrors reason)
		{
			Log.Error(LogModule.SystemTrace, String.Format("ShredderOnFailed {0} {1}", partition, reason));

			_errorPartitions.Add(
				new FailedEntry
				{
					path = partition.ToString(),
					Reason = reason,
				});
		}

		private void ShredderOnFinished(List<string> remainingPartitions)
		{
			Log.Info(LogModule.SystemTrace, "ShredderOnFinished remaining: " + String.Join("; ", remainingPartitions), false);

			// Appended rather than replaced; Shred clears the list before each run so results of
			// different runs do not mix.
			_remainingPartitions.AddRange(remainingPartitions);
			_status = EResponse.Complete;
		}

		public DefaultResponse Shred(PartitionShredderArgs args)
		{
			// Only one shred can run at a time; a second request gets NotSupported and leaves the
			// current run's state untouched.
			if (_shredder.IsBusy())
			{
				return new DefaultResponse { Response = EResponse.NotSupported };
			}

			_currentPartition = " ";
			_isCanceled = false;
			_processedPartitions.Clear();
			_errorPartitions.Clear();
			_remainingPartitions.Clear();

			// Start returning false means nothing runs, so the status goes straight to Error with
			// no finish event expected. The running status is set before Start, so a job that
			// finishes before Start returns keeps Complete.
			_status = EResponse.FunctionStillRunning;
			var started = _shredder.Start(args.DeletionMethod, args.Feature, args.Paths, args.ShreddedDiskLabel);
			if (!started) _status = EResponse.Error;

			return new DefaultResponse { Response = started ? EResponse.FunctionStillRunning : EResponse.Error };
		}

		public DefaultResponse Cancel()
		{
			// Cancelling when nothing is running returns Error and leaves the flag unset.
			if (!_shredder.IsBusy())
			{
				return new DefaultResponse { Response = EResponse.Error };
			}

			_shredder.Cancel();
			_isCanceled = true;

			return new DefaultResponse { Response = EResponse.Ok };
		}

		public PartitionShredderResponse GetStatus()
		{
			var currentStatus = new PartitionShredderResponse
			{
				ProgressArgs = new PartitionShredderProgressEventArgs
				                               {
				                               	ProgressPromille = _promille,
				                               	CurrentPartition = _currentPartition
				                               },
				FinishedArgs = null,
				DisksArgs = null,
				Response = _status,
			};

			// While running, only progress is filled in. Afterwards a pending disk query is
			// answered once, and later calls return the shred's finish lists; e.g.
			// QueryPhysicalDisks followed by two GetStatus calls yields DisksArgs, then
			// FinishedArgs.
			if (_status != EResponse.FunctionStillRunning)
			{
				if (_queryDisks)
				{
					_queryDisks = false;
					currentStatus.DisksArgs = new PartitionShredderQueryAllPhysicalDisksEventArgs
					                               {
					                               	Disks = _disks,
					                               };
				}
				else
				{
					currentStatus.FinishedArgs = new PartitionShredderFinishedEventArgs
					                               {
					                               	ErrorPartitions = _errorPartitions,
					                               	ProcessedPartitions = _processedPartitions,
					                               	RemainingPartitions = _remainingPartitions,
					                               };
				}
			}
			Log.Spam(LogModule.SystemTrace, String.Format("GetStatus -> {0}", _status));
			return currentStatus;
		}

		public DefaultResponse QueryPhysicalDisks()
		{
			// A repeat call while a disk query is pending does not subscribe twice and still
			// answers Ok.
			if (!_queryDisks)
			{
				_status = EResponse.FunctionStillRunning;
				_queryDisks = true;
				// Subscribed before the query starts so that a list delivered during the call is
				// not missed.
				_shredder.OnAllPhysicalDisks += ShredderOnDisks;
				_shredder.QueryAllPhysicalDisks();
			}
			return new DefaultResponse { Response = EResponse.Ok };
		}

		private void ShredderOnDisks(List<string> disks)
		{
			// Unsubscribes itself so each QueryPhysicalDisks call handles exactly one disk list.
			_shredder.OnAllPhysicalDisks -= ShredderOnDisks;
			_disks = disks;
			// Status is left alone while a shred is running, so the disk query does not mark that
			// run Complete.
			if (!_shredder.IsBusy())
			{
				_status = EResponse.Complete;
			}
		}
	}
}
