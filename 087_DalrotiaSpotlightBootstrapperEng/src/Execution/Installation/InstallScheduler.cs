/*
 * Runs queued installations one at a time. Enqueue adds a context and starts it only when nothing
 * is running, and each installer's finish handler then starts the next item. _currentItem and
 * InstallQueue are shared state guarded by _lockObject, and an item stays current from dequeue
 * until its installer reports finishing, so IsBusy stays true across that whole run. A failed run
 * is retried once with extra arguments while the failure state reports a first failure, and any
 * failed non-optional item empties the queue.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    [ExportEx(typeof(IInstallScheduler), IfAlreadyExported.AppendNotKeyed)]
    internal class InstallScheduler : IInstallScheduler
    {
        private readonly IInstallerFactory _installerFactory;
        private readonly IRestartOnFirstFailureState _restartOnFirstFailureState;
        private readonly IConditionAwaiter _conditionAwaiter;
        private readonly IClock _clock;
        private readonly Dalrotia.Spotlight.Bootstrapper.Logging.ILogger _logger;

        internal Queue<InstallationContext> InstallQueue { get; }
        /// <summary>
        /// Expected length of one installation, used by TerminateCurrent to shorten its wait once a
        /// run has gone past it.
        /// </summary>
        private static readonly TimeSpan AverageInstallationTime = TimeSpan.FromSeconds(90);

        private InstallationContext _currentItem;
        private DateTime _lastInstallationStartTime;
        /// <summary>
        /// True while the current item is on its single retry; StartInstallation resets it, and
        /// Finished reports it.
        /// </summary>
        private bool _isRetry;

        private readonly object _lockObject = new object();

        public event EventHandler<StartedEventArgs> Started;

        public event EventHandler<InstallationFinishedEventArgs> Finished;

        public event EventHandler<InstallationFinishedEventArgs> Retrying;

        public InstallScheduler(IInstallerFactory installerFactory, IRestartOnFirstFailureState restartOnFirstFailureState,
            IConditionAwaiter conditionAwaiter, IClock clock, ILogger<InstallScheduler> logger)
        {
            InstallQueue = new Queue<InstallationContext>();
            _installerFactory = installerFactory;
            _restartOnFirstFailureState = restartOnFirstFailureState;
            _conditionAwaiter = conditionAwaiter;
            _clock = clock;
            _logger = logger;
        }

        public bool IsBusy()
        {
            lock (_lockObject)
            {
                return _currentItem != null || InstallQueue.Any();
            }
        }

        public void Enqueue(InstallationContext installationContext)
        {
            lock (_lockObject)
            {
                _logger.Debug("Adding " + installationContext.File.Name + " to the installation queue...");
                InstallQueue.Enqueue(installationContext);
            }
            // Called outside the lock, and it starts the new item only if no installation is
            // current.
            CheckQueue();
        }

        public void ClearQueue()
        {
            lock (_lockObject)
            {
                InstallQueue.Clear();
            }
        }

        public void TerminateCurrent(TimeSpan gracefulTimeout)
        {
            ClearQueue();
            var installationTimeSpan = _clock.Now - _lastInstallationStartTime;
            // The result is never longer than gracefulTimeout and shrinks once the run passes the
            // average. With 30 s of grace and 80 s elapsed, 90 - 80 + 30 = 40 gives 30; with 100 s
            // elapsed it gives 20.
            var terminationTimeout = TimeSpanUtils.Min(AverageInstallationTime - installationTimeSpan + gracefulTimeout, gracefulTimeout);
            // The queue is already cleared, so this only waits for the current installation to end
            // on its own before cancelling it.
            if (_conditionAwaiter.Await(() => !IsBusy(),
                TimeSpanUtils.Min(terminationTimeout, gracefulTimeout),
                TimeSpan.FromSeconds(1)))
            {
                return;
            }
            // Read once so the null check and Cancel use the same reference even if the finish
            // handler clears _currentItem meanwhile.
            var context = _currentItem;
            if (context == null)
            {
                return;
            }
            _logger.Info("Terminating installation for " + context.PackageId + "...");
            context.Cancel();
        }

        private void CheckQueue()
        {
            _logger.Debug("Checking the installation queue...");
            if (!TryDequeue(out var context))
            {
                return;
            }
            StartInstallation(context);
        }

        /// <summary>
        /// Returns false when an installation is current or the queue is empty; otherwise it makes
        /// the head of the queue current.
        /// </summary>
        private bool TryDequeue(out InstallationContext context)
        {
            context = null;
            lock (_lockObject)
            {
                if (_currentItem != null)
                {
                    _logger.Info("Cannot dequeue: another installer is still running");
                    return false;
                }

                if (!InstallQueue.Any())
                {
                    _logger.Info("Cannot dequeue: installation queue is empty");
                    return false;
                }

                DequeueNextItem(out context);
                return true;
            }
        }

        private void OnInstallationFinished(object sender, InstallationFinishedEventArgs args)
        {
            var installer = (IApplicationInstaller)sender;
            // A restart is requested if the installer asked for one, or if a non-optional item
            // failed while the failure state reports a first failure.
            var shouldRestart = args.OperationResult.IsRestartRequired
                            || (args.OperationResult.Outcome != OperationOutcome.Succeeded
                                && !args.InstallationContext.Optional
                                && _restartOnFirstFailureState.HasFirstFailureOccurred());
            var operationResult = new OperationResult(args.OperationResult.Outcome,
                                                      shouldRestart,
                                                      args.OperationResult.ExitCode,
                                                      args.OperationResult.Errors);
            installer.InstallationFinished -= OnInstallationFinished;

            // Retries only once per item: on its first run, when it failed without a restart
            // request, and while the failure state reports a first failure. _currentItem stays
            // set, so the queue remains busy and no other item starts.
            if (!_isRetry && !args.OperationResult.IsRestartRequired
                && args.OperationResult.Outcome != OperationOutcome.Succeeded
                && _restartOnFirstFailureState.HasFirstFailureOccurred())
            {
                _isRetry = true;
                var opResult = new OperationResult(args.OperationResult.Outcome,
                                             false,
                                             args.OperationResult.ExitCode,
                                             args.OperationResult.Errors);
                UpdateInstallArguments(args.InstallationContext.InstallInfo, args.OperationResult);
                // Retrying reports the failed run with restart forced off, since another run
                // follows.
                Retrying?.Invoke(this, new InstallationFinishedEventArgs(args.InstallationContext,  opResult, false));
                var retryInstaller = _installerFactory.Create(args.InstallationContext.InstallInfo);
                retryInstaller.InstallationFinished += OnInstallationFinished;
                // The second run's finish re-enters this handler with _isRetry true, so it takes
                // the normal completion path below.
                retryInstaller.Start(_currentItem);
                return;
            }

            if (args.OperationResult.Outcome != OperationOutcome.Succeeded)
            {
                _restartOnFirstFailureState.SetNextFailureStatus();
            }

            InstallationFinishedEventArgs eventArgs = null;
            InstallationContext dequeued = null;
            lock (_lockObject)
            {
                // A finish for a context other than the current one raises no event and starts
                // nothing.
                if (_currentItem != null && args.InstallationContext == _currentItem)
                {
                    _currentItem = null;
                    eventArgs = new InstallationFinishedEventArgs(args.InstallationContext, operationResult, _isRetry);
                    // Dequeuing inside the same lock makes the next item current at once, so a
                    // concurrent Enqueue cannot start a second installer in between.
                    TryDequeueNext(out dequeued);
                }
            }
            if (eventArgs == null)
            {
                return;
            }
            // A failed non-optional item stops the rest: the queue is emptied, and the item
            // already made current is released without being started.
            if (!eventArgs.InstallationContext.Optional && eventArgs.OperationResult.Outcome != OperationOutcome.Succeeded)
            {
                ClearQueue();
                lock (_lockObject)
                {
                    if (dequeued != null && _currentItem == dequeued)
                    {
                        _currentItem = null;
                    }
                }
                dequeued = null;
            }
            // Finished carries the restart decision computed above, not the installer's own flag.
            Finished?.Invoke(this, new InstallationFinishedEventArgs(eventArgs.InstallationContext, eventArgs.OperationResult, _isRetry));
            _logger.Debug(
                $"Installation {eventArgs.OperationResult.Outcome.ToString().ToLowerInvariant()} for {eventArgs.InstallationContext.File.Name}, exit code: {eventArgs.OperationResult.ExitCode}");
            // Starting the next item here chains the queue, so each finish starts the following
            // installation.
            if (dequeued != null)
            {
                StartInstallation(dequeued);
            }
        }

        private void StartInstallation(InstallationContext context)
        {
            // Clears the retry flag so each new item gets its own single retry.
            _isRetry = false;
            Started?.Invoke(this, new StartedEventArgs(context));

            var installer = _installerFactory.Create(context.InstallInfo);
            // Subscribing before Start means a finish raised during Start is still handled.
            installer.InstallationFinished += OnInstallationFinished;
            installer.Start(context);
            _logger.Debug("Installation started for " + context.File.Name);
        }

        private bool TryDequeueNext(out InstallationContext context)
        {
            context = null;

            // Runs only under _lockObject from OnInstallationFinished. Unlike TryDequeue, it does
            // not check _currentItem, which the caller has just cleared.
            if (!InstallQueue.Any())
            {
                return false;
            }

            DequeueNextItem(out context);
            return true;
        }

        private void DequeueNextItem(out InstallationContext context)
        {
            // Records the start time that TerminateCurrent uses to work out the elapsed time.
            _lastInstallationStartTime = _clock.Now;
            _currentItem = InstallQueue.Dequeue();
            context = _currentItem;
        }

        private static void UpdateInstallArguments(InstallInfo installInfo, OperationResult result)
        {
            // If there is no delegate or it returns an empty result, the arguments stay unchanged.
            // Otherwise the result is appended after a space, so /q plus /log gives /q /log.
            if (installInfo.RetryArguments == null)
            {
                return;
            }
            var updatedArgs = installInfo.RetryArguments(result);
            if (string.IsNullOrEmpty(updatedArgs))
            {
                return;
            }
            installInfo.Arguments += $" {updatedArgs}";
        }
    }
}
