/*
 * Runs selection changes one at a time, in the order they were added, on a single background
 * thread at lowest priority. Add enqueues under a lock and starts the worker when none is active.
 * The worker dequeues, calls ChangeSeveralItems for group changes or ChangeSingleItem otherwise,
 * and ends once it finds the queue empty. A group change with no Contains filter empties the queue
 * first, and if a group change is running, it raises a stop flag that the running callback reads
 * by reference. Both callback fields must be assigned before the first Add, since the worker
 * invokes them directly.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
  public class SelectionDispatcher
  {
    #region Fields

    /// <summary>
    /// Pending selections, touched only inside Synchronize.
    /// </summary>
    readonly Queue<Selection> _selectionQueue = new Queue<Selection>();
    private readonly object _synchObject = new object();
    /// <summary>
    /// Passed by ref to ChangeSeveralItems, so the callback sees it turn true when a later Add asks
    /// the running group change to stop.
    /// </summary>
    private bool _stopGroupSelection;
    Thread _changeAllThread;
    /// <summary>
    /// True from the Add that starts a worker until that worker sees an empty queue; both sides
    /// change it under the lock, which keeps a single worker running.
    /// </summary>
    private bool _workerActive;
    /// <summary>
    /// The group selection being processed now, or null; Add raises the stop flag only while this
    /// is set.
    /// </summary>
    private Selection _currentGroupSelection;
    public ChangeSeveralItems ChangeSeveralItems;
    public ChangeSingleItem ChangeSingleItem;
    /// <summary>
    /// When true, NormalizeQueue trims the queue after each group change.
    /// </summary>
    public bool WaitLastSelectAllEnd;


    #endregion

    #region Methods

    public void Add(Selection selection)
    {
      // AllItems shares the value of SeveralItems, so this is true for any group change not
      // narrowed by a Contains filter.
      var allChanged = selection.SelectionType == SelectionType.SeveralItems && string.IsNullOrEmpty(selection.Contains);
      Synchronize(() =>
                    {
                      // A full group change overrides everything still waiting, so pending
                      // selections are dropped.
                      if (allChanged)
                        _selectionQueue.Clear();
                      _selectionQueue.Enqueue(selection);

                      // No second thread is started while a worker runs, because that worker picks
                      // the new item up from the queue.
                      if (!_workerActive)
                      {
                        _workerActive = true;
                        StartChangeThread();
                      }
                      else if (allChanged && _currentGroupSelection != null)
                        _stopGroupSelection = true;
                    });
    }

    void StartChangeThread()
    {
      _changeAllThread = TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, ThreadPriority.Lowest, () =>
                                                                                                                        {
                                                                                                                          var anyItems = true;
                                                                                                                          while (anyItems)
                                                                                                                          {
                                                                                                                            Selection selection = null;
                                                                                                                            Synchronize(() =>
                                                                                                                                          {
                                                                                                                                            // The queue is never empty here, since a worker
                                                                                                                                            // starts only after an enqueue and loops again only
                                                                                                                                            // after seeing items under the lock.
                                                                                                                                            selection = _selectionQueue.Dequeue();
                                                                                                                                            if (selection.SelectionType == SelectionType.SeveralItems)
                                                                                                                                              _currentGroupSelection = selection;
                                                                                                                                          });

                                                                                                                            if (selection.SelectionType == SelectionType.SeveralItems)
                                                                                                                            {
                                                                                                                              // Runs outside the lock, so Add can enqueue or set
                                                                                                                              // the stop flag while the callback works.
                                                                                                                              ChangeSeveralItems.Invoke(selection.Args, ref _stopGroupSelection);
                                                                                                                              Synchronize(() =>
                                                                                                                              {
                                                                                                                                // Cleared after each group change so the next one
                                                                                                                                // does not start out already stopped.
                                                                                                                                _stopGroupSelection = false;
                                                                                                                                _currentGroupSelection = null;
                                                                                                                              });
                                                                                                                              if (WaitLastSelectAllEnd)
                                                                                                                                Synchronize(() => { NormalizeQueue(selection); });
                                                                                                                            }
                                                                                                                            
                                                                                                                            else
                                                                                                                              ChangeSingleItem.Invoke(selection.Args);

                                                                                                                            // The loop ends as soon as the queue is seen empty, and the worker is then marked
                                                                                                                            // inactive under the same lock, so an Add after this check starts a new thread.
                                                                                                                            Synchronize(() =>
                                                                                                                            {
                                                                                                                              anyItems = _selectionQueue.Any();
                                                                                                                              if (!anyItems)
                                                                                                                                _workerActive = false;
                                                                                                                            });
                                                                                                                          }
                                                                                                                        });
    }

    /// <summary>
    /// Scans the queue from the back for the last group change at position 1 or later. If one is
    /// found and the group change just finished has the same Value, one selection is removed from
    /// the front of the queue. Example: queue [single, group(true), single] after a group(true) run
    /// finds the group at index 1 and dequeues the front single.
    /// </summary>
    private void NormalizeQueue(Selection lastSelection)
    {
      if (!_selectionQueue.Any())
        return;

      var selectionList = _selectionQueue.ToList();
      // Index 0 is not examined, so a queue whose only group change is at the front stays as it
      // is.
      for (var i = selectionList.Count - 1; i >= 1; i--)
      {
        if (selectionList[i].SelectionType == SelectionType.SeveralItems)
        {
          selectionList = selectionList.Skip(i).ToList();
          break;
        }
      }

      // Equal counts mean no later group change was found.
      if (selectionList.Count == _selectionQueue.Count)
        return;

      if (lastSelection.SelectionType == SelectionType.SeveralItems && (lastSelection.Value == selectionList[0].Value))
        _selectionQueue.Dequeue();
    }

    void Synchronize(Action action)
    {
      // Every shared field of the dispatcher goes through this one lock.
      lock (_synchObject)
      {
        action.Invoke();
      }
    }

    public bool IsBusy()
    {
      // Reports on the last started worker thread through CleanerCommonUtils.ThreadIsBusy.
      return CleanerCommonUtils.ThreadIsBusy(ref _changeAllThread);
    }
    #endregion
  }
}
