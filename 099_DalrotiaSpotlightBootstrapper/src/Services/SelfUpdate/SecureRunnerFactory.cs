/*
 * Builds runners for self-update by asking the process factory for a new executable process on
 * every Create call. It wraps that process in a SecureRunner together with the injected event
 * tracker and retry policy.
 */
using DryIocAttributes;

using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper.Retry;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;


namespace Dalrotia.Spotlight.Bootstrapper.Services.SelfUpdate;

/// <summary>
/// Registered with the DryIoc container under the ISecureRunnerFactory interface.
/// </summary>
[ExportEx(typeof(ISecureRunnerFactory))]
public class SecureRunnerFactory : ISecureRunnerFactory
{
    private readonly IExecutableProcessFactory _executableProcessFactory;
    private readonly IEventTracker _eventTracker;
    private readonly IRetryPolicy _retryPolicy;

    public SecureRunnerFactory(IExecutableProcessFactory executableProcessFactory,
        IEventTracker eventTracker, IRetryPolicy retryPolicy)
    {
        _executableProcessFactory = executableProcessFactory;
        _eventTracker = eventTracker;
        _retryPolicy = retryPolicy;
    }

    public IRunner Create()
    {
        // Each call creates a new process object, while the tracker and retry policy instances are
        // shared by all runners.
        return new SecureRunner(_executableProcessFactory.Create(), _eventTracker, _retryPolicy);
    }
}
