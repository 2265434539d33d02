/*
 * Exported to DryIoc as ISecureRunnerFactory. Each Create call returns a new SecureRunner around a
 * fresh process from the executable process factory, while all the runners share one event tracker
 * and one retry policy.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper.Retry;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    [ExportEx(typeof(ISecureRunnerFactory))]
    public class SecureRunnerFactory : ISecureRunnerFactory
    {
        private readonly IExecutableProcessFactory _executableProcessFactory;
        private readonly IEventTracker _eventTracker;
        private readonly IRetryPolicy _retryPolicy;

        public SecureRunnerFactory(IExecutableProcessFactory executableProcessFactory,
            IEventTracker eventTracker,
            IRetryPolicy retryPolicy)
        {
            _executableProcessFactory = executableProcessFactory;
            _eventTracker = eventTracker;
            _retryPolicy = retryPolicy;
        }

        /// <summary>
        /// A fresh process for each runner matters because disposing a Runner disposes its process.
        /// </summary>
        public IRunner Create() => new SecureRunner(_executableProcessFactory.Create(), _eventTracker, _retryPolicy);
    }
}
