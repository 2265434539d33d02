/*
 * Runs an action on a background thread and reports its progress and completion. StartAsync
 * initializes the operation context for the configured operation type and then passes the
 * subclass's Start to the task runner. Subclasses report progress through OnProgressChanged and
 * finish with OnFinishedChanged, which uninitializes that same operation type before raising
 * Finished, so each run pairs one Initialize with one Uninitialize. Both events are raised
 * synchronously on whichever thread calls these helpers.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;

namespace Dalrotia.Spotlight.Bootstrapper.Services
{
    public abstract class ActionServiceBase : IActionService
    {
        private readonly IOperationContext _operationContext;
        private readonly ITaskRunner _taskRunner;
        private readonly OperationType _operationType;

        /// <summary>
        /// Runs on the background thread; if an implementation never calls OnFinishedChanged, the
        /// operation context stays initialized and Finished never fires.
        /// </summary>
        protected abstract void Start();

        protected ActionServiceBase(IOperationContext operationContext, ITaskRunner taskRunner, IEventTracker eventTracker, BootstrapperAction action, OperationType operationType)
        {
            _operationContext = operationContext;
            _taskRunner = taskRunner;
            EventTracker = eventTracker;
            Action = action;
            _operationType = operationType;
        }

        public event EventHandler<EngineOperationFinishedEventArgs> Finished;

        public event EventHandler<OverallProgressChangedEventArgs> ProgressChanged;
       
        public BootstrapperAction Action { get; }

        /// <summary>
        /// Holds a value that subclasses maintain themselves; this base class never reads it or
        /// raises an event from it.
        /// </summary>
        protected int Progress { get; set; }
        
        protected IEventTracker EventTracker { get; }

        public void StartAsync()
        {
            // Initialize runs on the calling thread before the work is queued, so the context is
            // ready before Start can begin.
            _operationContext.Initialize(_operationType);
            _taskRunner.RunOnBackgroundThread(Start);
        }
        
        protected void OnFinishedChanged(EngineOperationFinishedEventArgs e)
        {
            // The context is released before the event fires, so Finished handlers already see it
            // uninitialized.
            _operationContext.Uninitialize(_operationType);
            Finished?.Invoke(this, e);
        }

        protected void OnProgressChanged(OverallProgressChangedEventArgs e)
        {
            ProgressChanged?.Invoke(this, e);
        }
    }
}
