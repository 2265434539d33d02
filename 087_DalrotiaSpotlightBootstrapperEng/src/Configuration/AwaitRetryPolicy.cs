/*
 * Decides whether to retry an operation whose result carries one chosen exit code. A matching
 * result is retried, after blocking the calling thread for a fixed pause, until a total deadline
 * passes. The deadline is fixed the first time a matching result is checked, not when the policy
 * is built, so one instance keeps its deadline for all later calls.
 */
using System;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class AwaitRetryPolicy : IRetryPolicy
    {
        private readonly IClock _clock;
        private readonly int _applyToExitCode;
        private readonly TimeSpan _retryTimeout;
        private readonly TimeSpan _totalTimeout;
        /// <summary>
        /// Null until TimeoutTime is first read, then holds that moment plus _totalTimeout for the
        /// rest of this instance's life.
        /// </summary>
        private DateTime? _timeoutTime;
        private readonly ILogger _logger = LoggerFactory.GetLogger<AwaitRetryPolicy>();

        public AwaitRetryPolicy(
            IClock clock,
            int applyToExitCode,
            TimeSpan retryTimeout,
            TimeSpan totalTimeout)
        {
            _clock = clock;
            _applyToExitCode = applyToExitCode;
            _retryTimeout = retryTimeout;
            _totalTimeout = totalTimeout;
        }

        private DateTime TimeoutTime
        {
            get { return _timeoutTime ?? (_timeoutTime = _clock.UtcNow + _totalTimeout).Value; }
        }

        public bool ShouldRetry(OperationResult operationResult)
        {
            // The && short-circuits, so a non-matching exit code never starts the deadline. With a
            // 10-minute total and a 30-second retry timeout, a first match at time T sets the
            // deadline to T+10min, and each match before then sleeps 30 seconds and returns true.
            var shouldRetry = operationResult.ExitCode == _applyToExitCode && _clock.UtcNow < TimeoutTime;
            if (shouldRetry)
            {
                _logger.Info($"{nameof(AwaitRetryPolicy)} applied. Waiting for {_retryTimeout}");
                Thread.Sleep(_retryTimeout);
            }
            return shouldRetry;
        }
    }
}
