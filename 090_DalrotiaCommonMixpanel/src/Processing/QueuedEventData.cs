using System.Collections.Generic;
using System.Linq;
using Dalrotia.Common.Mixpanel.Mixpanel.NET.Events;
using Dalrotia.Common.Mixpanel.Storage;

namespace Dalrotia.Common.Mixpanel.Processing
{
    /// <summary>
    /// Holds one queued event plus an optional link to its stored copy.
    /// </summary>
    internal sealed class QueuedEventData
    {
        /// <summary>
        /// The stored record must not be null here, since its Item is read before anything else.
        /// </summary>
        public QueuedEventData(IPersistentStorageRecord<MixpanelEvent> storedMixpanelEvent,
            IDictionary<string, object> additionalProperties) : this(storedMixpanelEvent.Item, storedMixpanelEvent)
        {
            // A null dictionary leaves the stored event's properties exactly as they were.
            if (additionalProperties == null) return;

            // merge the event properties with the stored ones
            // we need to take care not to overwrite properties stored with the orginal event
            // which are either MixpanelProperties, part of the original Event properties or retained from a previous requeueing
            var existingProps = storedMixpanelEvent.Item.Properties;
            // Keys already on the stored event win, so a retried or requeued event keeps its first
            // values. The dictionary is changed in place, so the stored record's item sees the
            // merged properties too.
            foreach (var prop in additionalProperties.Where(prop => !existingProps.ContainsKey(prop.Key)))
                existingProps[prop.Key] = prop.Value;
        }

        public QueuedEventData(MixpanelEvent mixpanelEvent,
            IPersistentStorageRecord<MixpanelEvent> storedMixpanelEvent = null)
        {
            MixpanelEvent = mixpanelEvent;
            StoredMixpanelEvent = storedMixpanelEvent;
        }


        public MixpanelEvent MixpanelEvent { get; }

        // if the event was made persistent in storage before it was enqueued 
        // we want to keep a reference to the stored event, to use later. 
        public IPersistentStorageRecord<MixpanelEvent> StoredMixpanelEvent { get; }
    }
}
