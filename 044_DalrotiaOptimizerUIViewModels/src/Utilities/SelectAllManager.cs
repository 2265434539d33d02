/*
 * Runs a select-all or deselect-all action on a background task and merges requests that arrive
 * while one is running. SubmitRequest starts a task when idle, or otherwise stores the request as
 * the single waiting one. When the task finishes, it runs again with the waiting request only if
 * that differs from the one just done. Otherwise it clears its state and raises SelectAllDone.
 * Both request fields are changed only while _mutex is held.
 */
using System;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;

namespace Dalrotia.Optimizer.UI.ViewModels.Utilities
{
    public class SelectAllManager
    {
        public event EventHandler<EventArgs> SelectAllDone;

        /// <summary>
        /// The action receives the request's SelectAll and ExpertCategories values. It must be set
        /// before SubmitRequest is called, or the request is logged and dropped.
        /// </summary>
        public Action<bool, bool> SelectAllProc { private get; set; }

        public void SubmitRequest(bool selectAll, bool expertCategories)
        {
            if (SelectAllProc == null)
            {
                Log.Error(LogModule.LogUIViewModels, "SelectAllProc is not assigned");
                return;
            }

            _mutex.WaitOne();

            try
            {
                var request = new Request
                {
                    SelectAll = selectAll,
                    ExpertCategories = expertCategories
                };

                if (_requestInProgress == null)
                {
                    _requestInProgress = request;
                    TaskFactory.Start("SelectAll", SelectAllTask, null);
                }
                else
                {
                    // Only the latest request waits; any earlier waiting request is overwritten.
                    _waitingRequest = request;
                }
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        private void SelectAllTask()
        {
            try
            {
                // Runs outside the mutex so new requests can queue in the meantime. A failure is
                // logged, and the manager still moves on to the waiting request.
                SelectAllProc(_requestInProgress.SelectAll, _requestInProgress.ExpertCategories);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.LogUIViewModels, "SelectAllProc failed: " + ex);
            }

            _mutex.WaitOne();

            try
            {
                // Example: while (true, false) runs, (false, false) and then (true, false) are
                // submitted. The waiting request now equals the finished one, so there is no rerun
                // and SelectAllDone fires.
                if (SelectionChanged())
                {
                    _requestInProgress = _waitingRequest;
                    _waitingRequest = null;
                    TaskFactory.Start("SelectAll", SelectAllTask, null);
                }
                else
                {
                    _requestInProgress = null;
                    _waitingRequest = null;

                    var handler = SelectAllDone;
                    if (handler != null)
                    {
                        // The event is raised with a null sender, on the thread running
                        // SelectAllTask, while the mutex is still held.
                        handler(null, EventArgs.Empty);
                    }
                }
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        private bool SelectionChanged()
        {
            // False when nothing is waiting, which ends the chain of runs.
            return _waitingRequest != null && !_waitingRequest.IsSame(_requestInProgress);
        }

        private class Request
        {
            public bool SelectAll;
            public bool ExpertCategories;

            public bool IsSame(Request request)
            {
                return SelectAll == request.SelectAll && ExpertCategories == request.ExpertCategories;
            }
        }

        private readonly Mutex _mutex = new Mutex();
        private Request _waitingRequest;
        private Request _requestInProgress;
    }
}
