/*
 * Base for monitored tasks: it holds progress against a maximum and a lifecycle state changed with
 * Interlocked. Start only takes effect from the state value just below Running and records the
 * start time. UpdateProgress works only while running and caps at the maximum. Finish fills
 * progress to the maximum and records the finish time. Ids are the type name without a trailing
 * "Task", then the given id.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring
{
    using System;
    using System.Threading;
    using Helper;

    public abstract class TaskBase
    {
        private int _state;

        protected TaskBase(IClock clock, string id, long maxProgress, TimeSpan timeout)
        {
            Clock = clock;
            Id = $"{GetTaskType()} {id}";
            MaxProgress = maxProgress;
            Timeout = timeout;
        }

        public string Id { get; }

        public TaskState State => (TaskState) _state;

        public long CurrentProgress { get; protected set; }

        public long MaxProgress { get; protected set; }

        public virtual bool IsAutoProgress => true;

        public TimeSpan Elapsed
        {
            // Measured up to now while unfinished, and zero when the task never started.
            get { return (FinishTime ?? Clock.UtcNow) - StartTime ?? TimeSpan.Zero; }
        }

        public virtual bool IsStuck => IsRunning && Clock.UtcNow - StartTime >= Timeout;

        public bool IsRunning => State == TaskState.Running;

        protected IClock Clock { get; }

        protected TimeSpan Timeout { get; }

        protected DateTime? StartTime { get; set; }

        private DateTime? FinishTime { get; set; }

        public void Start()
        {
            if (TryTransitionFromPrevious((int) TaskState.Running))
            {
                StartTime = Clock.UtcNow;
            }
        }

        public void UpdateProgress(long progress)
        {
            if (!IsRunning)
            {
                return;
            }

            // Capped at the maximum: with a maximum of 500, a report of 700 stores 500.
            CurrentProgress = Math.Min(MaxProgress, progress);
        }

        public void Finish()
        {
            if (!TryTransition((int) TaskState.Finished))
            {
                return;
            }

            CurrentProgress = MaxProgress;
            FinishTime = Clock.UtcNow;
        }

        private bool TryTransitionFromPrevious(int state)
        {
            // Succeeds only if the current value is exactly one below the target, so a second
            // Start does nothing.
            return Interlocked.CompareExchange(ref _state, state, state - 1) == state - 1;
        }

        private bool TryTransition(int state)
        {
            // Sets the state whatever it was and returns false only if it already held that value,
            // so Finish's side effects run once.
            return Interlocked.Exchange(ref _state, state) != state;
        }

        private string GetTaskType()
        {
            var typeName = GetType().Name;
            // For example, "DownloadTask" becomes "Download".
            return typeName.EndsWith("Task") 
                ? typeName.Substring(0, typeName.Length - 4) 
                : typeName;
        }
    }
}
