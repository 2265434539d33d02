/*
 * Pairs each event-tracking message name with its message type in a descriptor.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public class EventTrackerMessages
    {
        public const string UpdateEventTrackingEnabled = "EVENTTRACKER.UPDATE_TRACKING_ENABLED";
        public const string RequestEventTrackingEnabled = "EVENTTRACKER.REQUEST_TRACKING_ENABLED";

        /// <summary>
        /// Each read builds a new descriptor; updates use Message&lt;EventTrackerUpdateCommand&gt;,
        /// while requests use plain Message.
        /// </summary>
        public static MessageDescriptor UpdateMessageDescriptor => new MessageDescriptor(UpdateEventTrackingEnabled, typeof(Message<EventTrackerUpdateCommand>));
        public static MessageDescriptor RequestUpdateEventTrackingEnabledDescriptor => new MessageDescriptor(RequestEventTrackingEnabled, typeof(Message));
    }
}
