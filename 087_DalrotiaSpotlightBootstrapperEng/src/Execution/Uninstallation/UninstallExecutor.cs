/*
 * Runs package uninstallations one at a time. Queued packages are taken in order, each gets an
 * uninstaller from the factory, and the finished callback clears the current item before starting
 * the next. A failed result ends the run: the rest of the queue is drained and each drained
 * package is reported as cancelled. _currentItem and the queue share one lock, while events are
 * raised outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation
{
    [ExportEx(typeof(IUninstallExecutor))]
    public class UninstallExecutor : IUninstallExecutor
    {
        private readonly IUninstallerFactory _uninstallerFactory;
        private readonly Queue<StatefulApplicationPackage> _uninstallQueue = new Queue<StatefulApplicationPackage>();
        private readonly object _lockObject = new object();

        /// <summary>
        /// The package whose uninstaller is running, or null when idle. The null value is what lets
        /// CheckQueue start the next package.
        /// </summary>
        private StatefulApplicationPackage _currentItem;

        public event EventHandler<OperationEventArgs> UninstallStarted;
        public event EventHandler<OperationFinishedEventArgs> UninstallFinished;
        public event EventHandler<OperationEventArgs> UninstallCancelled;

        public UninstallExecutor(IUninstallerFactory uninstallerFactory)
        {
            _uninstallerFactory = uninstallerFactory;
        }

        public void EnqueueRange(IEnumerable<StatefulApplicationPackage> packages)
        {
            lock (_lockObject)
            {
                // CheckQueue runs after adding, so a call on an idle executor starts the first
                // uninstall at once. While an uninstall is running, the new items just wait.
                packages.ForEach(_uninstallQueue.Enqueue);
            }

            CheckQueue();
        }

        private void CheckQueue()
        {
            StatefulApplicationPackage item = null;

            lock (_lockObject)
            {
                if (_currentItem == null && _uninstallQueue.Any())
                {
                    _currentItem = _uninstallQueue.Dequeue();
                    item = _currentItem;
                }
            }

            if (item == null)
            {
                return;
            }

            UninstallStarted?.Invoke(this, new OperationEventArgs(item.Package));

            // The uninstall command comes from the package's recorded state, and the behaviour
            // settings come from its UninstallInfo.
            var context = new UninstallationContext(item.State.UninstallString, item.Package.UninstallInfo);
            IApplicationUninstaller uninstaller = _uninstallerFactory.Create(item.Package.UninstallInfo);
            uninstaller.UninstallationFinished += OnUninstallationFinished;
            uninstaller.Start(context);
        }

        private void OnUninstallationFinished(object sender, UninstallationFinishedEventArgs args)
        {
            IApplicationUninstaller uninstaller = sender as IApplicationUninstaller;

            if (uninstaller == null)
            {
                return;
            }

            // Unsubscribed first, because each uninstaller serves a single package.
            uninstaller.UninstallationFinished -= OnUninstallationFinished;

            // When a PostUninstallAction exists, its returned result replaces the original one.
            // The replacement is what gets reported and what decides whether the queue is
            // cancelled.
            if (args.UninstallInfo.PostUninstallAction != null)
            {
                args = new UninstallationFinishedEventArgs(args.UninstallInfo, args.UninstallInfo.PostUninstallAction(args.OperationResult));
            }

            StatefulApplicationPackage package;
            StatefulApplicationPackage[] cancelledItems = null;

            lock (_lockObject)
            {
                // Callbacks whose UninstallInfo is not, by reference, the current item's
                // UninstallInfo are ignored.
                if (_currentItem == null || (ReferenceEquals(args.UninstallInfo, _currentItem.Package.UninstallInfo) == false))
                {
                    return;
                }

                package = _currentItem;
                _currentItem = null;

                if (args.OperationResult.Outcome != OperationOutcome.Success)
                {
                    // ToArray forces the lazy iterator to drain the queue while the lock is still
                    // held.
                    cancelledItems = DequeueCancelledItems().ToArray();
                }
            }

            UninstallFinished?.Invoke(this, new OperationFinishedEventArgs(package.Package, args.OperationResult, false));

            if (cancelledItems != null)
            {
                cancelledItems.ForEach(cancelledItem => UninstallCancelled?.Invoke(this, new OperationEventArgs(cancelledItem.Package)));
            }

            // After a failure the queue is already empty, so this call does nothing; otherwise it
            // starts the next package.
            CheckQueue();
        }

        private IEnumerable<StatefulApplicationPackage> DequeueCancelledItems()
        {
            while (_uninstallQueue.Any())
            {
                yield return _uninstallQueue.Dequeue();
            }
        }
    }
}
