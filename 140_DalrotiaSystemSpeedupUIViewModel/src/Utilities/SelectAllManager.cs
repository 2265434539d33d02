/*
 * Runs the select-all callback on a background task and coalesces requests that arrive during a
 * run. At most one request runs and at most one waits. When a run ends, the waiting request starts
 * next only if it differs from the one just run; otherwise both slots are cleared and
 * SelectAllDone is raised. A shared mutex guards both request slots, and SelectAllProc must be set
 * before submitting.
 */
using System;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.Utilities
{
    public class SelectAllManager
    {
        public Action<bool, bool> SelectAllProc { private get; set; }
        public event EventHandler<EventArgs> SelectAllDone;

        private Request _waitingRequest = null;
        private Request _requestInProgress = null;
        private readonly Mutex _mutex = new Mutex();

        public void SubmitRequest(bool selectAll, bool expertCategories)
        {
            if (SelectAllProc == null)
            {
                Log.Error(LogModule.Application, "SelectAllProc is not assigned");
                return;
            }

            _mutex.WaitOne();
            try
            {
                Request req = new Request() { SelectAll = selectAll, ExpertCategories = expertCategories };
                if (_requestInProgress == null)
                {
                    _requestInProgress = req;
                    TaskFactory.Start("SelectAll", SelectAllTask, null);
                }
                else
                {
                    // A later submit overwrites this, so only the latest waiting request survives.
                    _waitingRequest = req;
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
                SelectAllProc(_requestInProgress.SelectAll, _requestInProgress.ExpertCategories);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Application, "SelectAllProc failed: " + ex);
            }

            // The callback ran outside the lock, so submits made during it were queued rather than
            // blocked.
            _mutex.WaitOne();
            try
            {
                if (SelectionChanged())
                {
                    _requestInProgress = _waitingRequest;
                    _waitingRequest = null;
                    TaskFactory.Start("SelectAll", SelectAllTask, null);
                }
                else
                {
                    // An identical waiting request is dropped instead of re-run. The event is
                    // raised with a null sender on the task's thread while the mutex is still
                    // held.
                    _requestInProgress = null;
                    _waitingRequest = null;

                    var handler = SelectAllDone;
                    if (handler != null)
                    {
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
    }
}
