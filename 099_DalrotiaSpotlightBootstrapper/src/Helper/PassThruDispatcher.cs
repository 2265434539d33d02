/*
 * A dispatcher that runs each action synchronously on the calling thread.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    internal class PassThruDispatcher : IDispatcher
    {
        public void Invoke(Action action)
        {
            action();
        }
    }
}
