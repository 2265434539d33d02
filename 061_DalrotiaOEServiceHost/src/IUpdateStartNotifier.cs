/*
 * Pairs a NotifyForUpdateCanBeStarted call with the UpdateCanBeStarted event.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IUpdateStartNotifier
    {
        event EventHandler<EventArgs> UpdateCanBeStarted;

        void NotifyForUpdateCanBeStarted();
    }
}
