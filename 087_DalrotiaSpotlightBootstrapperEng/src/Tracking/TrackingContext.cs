/*
 * Counts repeated initializations with the same operation type so callers can tell a retry from a
 * first run; every read throws until Initialize has been called once.
 */
using System;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Tracking
{
    [ExportEx(typeof(ITrackingContext), IfAlreadyExported = IfAlreadyExported.AppendNotKeyed)]
    internal class TrackingContext : ITrackingContext
    {
        private OperationType? _operationType;
        private int _attempt;

        public void Initialize(OperationType operationType)
        {
            // Calling Initialize(X) twice gives an attempt count of 1, so IsRetry becomes true.
            if (_operationType == operationType)
            {
                _attempt++;
                return;
            }

            _operationType = operationType;
        }

        public OperationType OperationType => GetInitialized(_operationType).GetValueOrDefault();

        public bool IsRetry => Attempt > 0;

        private int Attempt => GetInitialized(_attempt);

        /// <summary>
        /// The guard checks only _operationType, so Attempt is gated on the same condition.
        /// </summary>
        private T GetInitialized<T>(T value)
        {
            if (!_operationType.HasValue)
            {
                throw new InvalidOperationException("TrackingContext is not initialized. Please call the Initialize method first");
            }

            return value;
        }
    }
}
