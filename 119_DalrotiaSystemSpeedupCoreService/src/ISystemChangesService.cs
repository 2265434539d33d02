namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using System;
    using System.Collections.Generic;

    // The interface that encapsulates system changes.
    public interface ISystemChangesService
    {
        /// <summary>
        /// A null path leaves the monitored location to the implementation.
        /// </summary>
        void Start(bool async, string path = null);
        void Stop(bool async);

        /// <summary>
        /// startIndex lets callers read only changes after those already fetched; flags filters
        /// which kinds are returned.
        /// </summary>
        IEnumerable<object> GetChanges(int flags, int startIndex = 0);
        void ClearChanges();
        void Clear();

        long CountChanges();

        // Lock or unlock changes. Useful when we are restoring an image, 
        // to ignore the changes caused by the restoration process itself.
        void LockChanges(bool isLocked);

        bool Active();

        void Update(bool async);

        /// <summary>
        /// Lets a single event id be skipped by the change tracking.
        /// </summary>
        void IgnoreEvent(int eventId);
        event EventHandler DbUpdated;
    }
}
