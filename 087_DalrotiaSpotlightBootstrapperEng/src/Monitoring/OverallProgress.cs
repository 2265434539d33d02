/*
 * Combines monitored tasks into one overall percentage that starts at an offset and only rises. A
 * loop built in the constructor calls OnUpdate every 250 ms while the percentage is below 100.
 * Each pass snapshots the tasks, advances auto-progress tasks by an estimated speed, recomputes
 * the percentage and reports stuck tasks. Reset clears the tasks and restarts from the offset, and
 * AddTasks adds work and asks the loop to run. Subscribers get Changed with the whole-number
 * percent.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using DryIocAttributes;
    using Helper;
    using Tracking;

    [ExportEx(typeof(IOverallProgress))]
    internal class OverallProgress : IOverallProgress
    {
        /// <summary>
        /// Units per second assumed for auto-progress tasks until a finished task of the same type
        /// gives a measured rate.
        /// </summary>
        private const double DefaultProgressPerSecond = 1000;

        private readonly IProgressOffset _progressOffset;
        private readonly IEventTracker _eventTracker;
        private readonly IUpdateLoop _updateLoop;
        private readonly TimeSpan _updateInterval = TimeSpan.FromMilliseconds(250);
        private readonly TasksCollection _tasks = new TasksCollection();

        private double _percent;
        /// <summary>
        /// Flag of 0 or 1, switched with Interlocked so the hanging-operation event is sent at most
        /// once between resets.
        /// </summary>
        private int _isHangingOperationReported;
        /// <summary>
        /// Offset cached on first use from the offset provider and re-read by Reset.
        /// </summary>
        private int? _offset;

        public event EventHandler<OverallProgressChangedEventArgs> Changed;
        
        public OverallProgress(IEventTracker eventTracker, IProgressOffset progressOffset, IUpdateLoopFactory updateLoopFactory)
        {
            _eventTracker = eventTracker;
            _progressOffset = progressOffset;
            _updateLoop = updateLoopFactory.Create(() => Percent < 100, OnUpdate, _updateInterval);
        }

        public double Percent
        {
            get { return _percent; }
            // Values not above the current one are ignored, so the reported percentage never goes
            // down through this setter.
            private set
            {
                var originalValue = _percent;
                if (value <= originalValue)
                {
                    return;
                }

                Interlocked.CompareExchange(ref _percent, value, originalValue);
                RaiseProgressChanged();
            }
        }

        private int Offset => _offset ?? (_offset = _progressOffset.Value).Value;

        public void Reset()
        {
            _tasks.Clear();
            _offset = _progressOffset.Value;
            // Written directly rather than through Percent, whose setter would refuse a value
            // lower than the current one.
            _percent = _progressOffset.Value;
            RaiseProgressChanged();
            Interlocked.Exchange(ref _isHangingOperationReported, 0);
        }

        public void ResetOffset()
        {
            _progressOffset.Reset();
        }

        public void AddTasks(IEnumerable<TaskBase> tasks)
        {
            _tasks.AddRange(tasks);
            _updateLoop.EnsureRunning();
        }

        private void OnUpdate(TimeSpan elapsedSincePreviousRun)
        {
            // One snapshot per pass, so the increment, the calculation and the stuck check all see
            // the same tasks.
            var snapshot = _tasks.Collect();
            IncrementAutoProgress(snapshot, elapsedSincePreviousRun);

            Percent = CalculateProgress(snapshot);
            ReportStuckTasks(snapshot);
        }

        private void ReportStuckTasks(IEnumerable<TaskBase> tasks)
        {
            var stuckTasks = tasks.Where(task => task.IsStuck).Select(task => task.Id).ToArray();

            if (stuckTasks.Any() && Interlocked.CompareExchange(ref _isHangingOperationReported, 1, 0) == 0)
            {
                _eventTracker.OperationHanging(stuckTasks);
            }
        }

        /// <summary>
        /// Each task counts equally, whatever its size, and the average fraction is scaled into the
        /// range between the offset and 100. Example: offset 20 and tasks at 50% and 100% give an
        /// average of 0.75, so 20 + 0.75 × 80 = 80.
        /// </summary>
        private double CalculateProgress(ICollection<TaskBase> tasks)
        {
            var offset = Math.Min(Offset, 100);
            if (offset == 100)
            {
                return offset;
            }

            if (!tasks.Any())
            {
                return offset;
            }

            var progress = tasks.Select(task => SafeDivide(task.CurrentProgress, task.MaxProgress)).Sum() / tasks.Count;
            progress = offset + progress * (100 - offset);

            return Math.Min(progress, 100);
        }

        private static void IncrementAutoProgress(IEnumerable<TaskBase> tasks, TimeSpan elapsedSincePreviousRun)
        {
            var autoProgressTasks = tasks.Where(task => task.IsAutoProgress).ToArray();
            var averageSpeedPerType = autoProgressTasks
                .GroupBy(task => task.GetType())
                .ToDictionary(group => group.Key, CalculateAverageSpeed);

            foreach (var task in autoProgressTasks.Where(task => task.IsRunning))
            {
                // Speed is in units per second and elapsed time is in milliseconds, hence the
                // division by 1000; at 1000 units/s over 250 ms a task gains 250.
                var progress = (long) (averageSpeedPerType[task.GetType()]*elapsedSincePreviousRun.TotalMilliseconds);
                task.UpdateProgress(task.CurrentProgress + progress/1000);
            }
        }

        /// <summary>
        /// The measured rate is the summed maximum of finished tasks divided by their summed
        /// elapsed seconds. It falls back to the default when none has finished or the rate works
        /// out to zero, for example with zero elapsed time.
        /// </summary>
        private static double CalculateAverageSpeed(IEnumerable<TaskBase> tasks)
        {
            var finishedTasks = tasks.Where(task => task.State == TaskState.Finished).ToArray();
            if (!finishedTasks.Any())
            {
                return DefaultProgressPerSecond;
            }

            var bytesPerSecond = SafeDivide(finishedTasks.Sum(task => task.MaxProgress), finishedTasks.Sum(task => task.Elapsed.TotalSeconds));
            if (bytesPerSecond != 0)
            {
                return bytesPerSecond;
            }

            return DefaultProgressPerSecond;
        }

        private static double SafeDivide(long dividend, double divisor)
        {
            return divisor == 0 ? 0 : dividend / divisor;
        }

        private void RaiseProgressChanged()
        {
            // The cast truncates, so 99.9 is reported as 99.
            Changed?.Invoke(this, new OverallProgressChangedEventArgs((int) _percent));
        }
    }
}
