/*
 * Carries one flag that switches event tracking on or off; the constructor sets it, and the
 * property stays writable afterwards.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    public class EventTrackerUpdateCommand
    {
        public EventTrackerUpdateCommand(bool eventTrackerEnabled)
        {
            EventTrackerEnabled = eventTrackerEnabled;
        }

        [DataMember]
        public bool EventTrackerEnabled { get; set; }
    }
}
