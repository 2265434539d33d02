/*
 * A disposable handle whose IsFirst tells whether this instance was the first one created.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    using System;

    internal interface ISingleInstance : IDisposable
    {
        bool IsFirst { get; }
    }
}
