namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.Retry
{
    using System;

    /// <summary>
    /// A fluent builder in which each With method returns the builder so calls can chain, and Build
    /// produces the policy. WithWaitAndRetry takes a delay, a maximum retry count and an error
    /// callback that receives the exception and a uint.
    /// </summary>
    public interface IRetryPolicyBuilder
    {
        IRetryPolicyBuilder WithWaitAndRetry(TimeSpan delay, uint maxRetries, Action<Exception, uint> onError);

        IRetryPolicyBuilder WithFallback(Action action, Action<Exception> onError);
        
        IRetryPolicyBuilder WithCompletion(Action onCompletion);

        IAsyncRetryPolicy Build();
    }
}
