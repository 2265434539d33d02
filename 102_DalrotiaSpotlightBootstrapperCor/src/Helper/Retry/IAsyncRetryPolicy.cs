/*
 * Runs an action under the built retry policy, and the call returns nothing.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.Retry
{
    using System;

    public interface IAsyncRetryPolicy
    {
        void ExecuteAsync(Action action);
    }
}
