/*
 * Stands in for every install-type service with a timed progress run that performs no real work.
 * Start raises progress from 0 to 100 in steps of 10, or stops early when Cancel is called. It
 * then completes the progress stream and raises a finished event with a result chosen from the
 * fields, turning a cancelled run into UserCancel. Retry and rollback simply run Start again.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Services.AvirastMigration;
using Dalrotia.Spotlight.Bootstrapper.Services.Installation;
using Dalrotia.Spotlight.Bootstrapper.Services.Migration;
using Dalrotia.Spotlight.Bootstrapper.Services.Repair;
using Dalrotia.Spotlight.Bootstrapper.Services.Rollback;
using Dalrotia.Spotlight.Bootstrapper.Services.Uninstallation;
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Reactive.Subjects;

namespace Dalrotia.Spotlight.Bootstrapper.Services
{
    internal class Simulator : ActionServiceBase, IInstallService, IUninstallService, IRepairService, IRollbackService, IMigrationService, IAvirastMigrationService
    {
        private readonly IThread _thread;
        private readonly EngineOperationResult _result;
        private readonly bool _isRestartRequired;
        /// <summary>
        /// Reported only when the result is VerificationError.
        /// </summary>
        private readonly VerificationResult _verificationResult = VerificationResult.NoProduct;
        /// <summary>
        /// Divided by 100 to get the delay between steps: 20 s / 100 = 200 ms.
        /// </summary>
        private readonly TimeSpan _timeToReachMaxProgress = TimeSpan.FromSeconds(20);
        private bool _cancelled;
        /// <summary>
        /// Returned by RollbackAsync; it sends every progress value and completes at the end of
        /// Start.
        /// </summary>
        private readonly Subject<Progress> _progress = new Subject<Progress>();
        private readonly bool _shouldPerformMigration;

        public Simulator(IProgramOptions programOptions, ITaskRunner taskRunner, IEventTracker eventTracker, IThread thread, IOperationContext operationContext) :
            base(operationContext, taskRunner, eventTracker, programOptions.Action, OperationType.NoOperationSimulation)
        {
            _thread = thread;
        }

        public void RetryAsync()
        {
            StartAsync();
        }

        public Reactive.IObservable<Progress> RollbackAsync()
        {
            StartAsync();

            return _progress;
        }

        public bool ShouldPerformMigration()
        {
            return _shouldPerformMigration;
        }

        public void Cancel()
        {
            _cancelled = true;
        }

        protected override void Start()
        {
            UpdateProgress(0);
            // Each pass sleeps 200 ms and adds 10, so from 0 it reaches 100 after ten steps, about
            // two seconds.
            while (!_cancelled && Progress < 100)
            {
                _thread.Sleep(TimeSpan.FromMilliseconds(_timeToReachMaxProgress.TotalMilliseconds / 100));
                UpdateProgress(Progress + 10);
            }
            // Makes sure 100 is reported even when Cancel ended the loop early.
            UpdateProgress(100);

            // OnCompleted is called at the end of each run; a second run calls OnNext again on the
            // same subject afterwards.
            _progress.OnCompleted();

            var eventArgs = _result == EngineOperationResult.VerificationError
                ? new EngineOperationFinishedEventArgs(_verificationResult, null)
                : new EngineOperationFinishedEventArgs(_cancelled ? EngineOperationResult.UserCancel : _result, _isRestartRequired, null);
            // Cleared before the finished event so a later retry is not treated as cancelled; the
            // cancellation has already been captured in eventArgs.
            _cancelled = false;
            OnFinishedChanged(eventArgs);
        }

        private void UpdateProgress(int value)
        {
            // Progress is set before the notifications go out, so the loop condition and any
            // listeners see the same value.
            Progress = value;
            _progress.OnNext(new Progress(value));
            OnProgressChanged(new OverallProgressChangedEventArgs(value));
        }
    }
}
