using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;


namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    /// <summary>
    /// Provides selection dispatcher
    /// </summary>
    public class SelectionDispatcher
    {
        private readonly Queue<Selection> _selectionQueue = new Queue<Selection>();
        private readonly object _synchObject = new object();
        private bool _stopGroupSelection;
        private Thread _changeAllThread;
        private bool _workerActive;
        private Selection _currentGroupSelection;

        /// <summary>
        /// Callback for several items to perform selection
        /// </summary>
        public ChangeSeveralItems ChangeSeveralItems;

        /// <summary>
        /// Callback for single item to perform selection
        /// </summary>
        public ChangeSingleItem ChangeSingleItem;

        /// <summary>
        /// Force to wait until all group selections are finished
        /// </summary>
        public bool WaitLastSelectAllEnd;

        /// <summary>
        /// Add new item to collection for selection
        /// </summary>
        /// <param name="selection">selection data</param>
        public void Add(Selection selection)
        {
            // A Several selection with no Contains filter means the whole list changed.
            var allChanged = selection.SelectionType == SelectionType.Several &&
                             string.IsNullOrEmpty(selection.Contains);

            Synchronize(() =>
            {
                // A change-all supersedes everything still queued, so pending selections are
                // dropped before it is enqueued.
                if (allChanged)
                    _selectionQueue.Clear();
                _selectionQueue.Enqueue(selection);

                // If the worker is already running, a change-all also raises the stop flag so an
                // ongoing group change aborts early.
                if (!_workerActive)
                {
                    _workerActive = true;
                    StartChangeThread();
                }
                else if (allChanged && _currentGroupSelection != null)
                    _stopGroupSelection = true;
            });
        }

        /// <summary>
        /// Creates new selection worker thread
        /// </summary>
        private void StartChangeThread()
        {
            _changeAllThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, ThreadPriority.Lowest, () =>
            {
                var anyItems = true;
                while (anyItems)
                {
                    Action lastSelectionAction = null;
                    Selection selection = null;

                    //synch queue get
                    Synchronize(() =>
                    {
                        // The worker starts only after Add enqueued, so the queue holds at least
                        // one item on entry. The loop exits as soon as it is found empty.
                        selection = _selectionQueue.Dequeue();
                        if (selection.SelectionType == SelectionType.Several)
                            _currentGroupSelection = selection;
                    });

                    if (selection.SelectionType == SelectionType.Several)
                    {
                        // The stop flag is passed by ref so Add can interrupt the callback. It is
                        // reset afterwards so the next group change starts fresh.
                        ChangeSeveralItems(selection.Args, ref _stopGroupSelection);
                        Synchronize(() =>
                        {
                            _stopGroupSelection = false;
                            _currentGroupSelection = null;
                        });

                        if (WaitLastSelectAllEnd)
                        {
                            lastSelectionAction = lastSelectionAction ?? (() =>
                            {
                                // This runs under the lock so Add cannot change the queue while it
                                // is being pruned.
                                NormalizeQueue(selection);
                            });

                            Synchronize(lastSelectionAction);
                        }
                    }
                    else
                        ChangeSingleItem(selection.Args);

                    //synch queue get thread
                    Action checkAnyResultItemsAction = () =>
                    {
                        // The emptiness check is made under the lock. An Add that arrives after
                        // the loop has ended sees the worker marked inactive and starts a new
                        // one.
                        anyItems = _selectionQueue.Any();
                        if (!anyItems)
                            _workerActive = false;
                    };

                    Synchronize(checkAnyResultItemsAction);
                }
            }, null);
        }

        /// <summary>
        /// Removes all group selection prior last selection of all
        /// </summary>
        /// <param name="lastSelection">latest group selection</param>
        private void NormalizeQueue(Selection lastSelection)
        {
            if (!_selectionQueue.Any())
                return;

            var collection = _selectionQueue.ToList();
            // This finds the last Several selection, excluding index 0. The kept list starts
            // there, so earlier entries count as superseded.
            for (var i = collection.Count - 1; i >= 1; i--)
            {
                if (collection[i].SelectionType != SelectionType.Several)
                    continue;

                collection = collection.Skip(i).ToList();
                break;
            }

            // An unchanged length means no later group selection exists, so nothing is removed.
            if (collection.Count == _selectionQueue.Count)
                return;

            // At most the head of the queue is removed. That happens only when the processed group
            // selection and the first kept selection share the same check value.
            if (lastSelection.SelectionType == SelectionType.Several && lastSelection.Value == collection[0].Value)
                _selectionQueue.Dequeue();
        }

        /// <summary>
        /// Custom syncrhornized access
        /// </summary>
        /// <param name="action">requested action</param>
        private void Synchronize(Action action)
        {
            var lockTaken = false;
            try
            {
                // The Monitor.Enter overload with lockTaken lets finally release the lock only
                // when it was really acquired, even if an exception hits during acquisition.
                Monitor.Enter(_synchObject, ref lockTaken);
                action.Invoke();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_synchObject);
            }
        }

        /// <summary>
        /// Check if selection thread is running
        /// </summary>
        /// <returns></returns>
        public bool IsBusy()
        {
            return CleanerCommonUtils.ThreadIsBusy(ref _changeAllThread);
        }
    }
}
