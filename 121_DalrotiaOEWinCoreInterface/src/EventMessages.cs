/*
 * Defines the two message-type strings for a new event and for its success reply.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public class EventMessages
    {
        public const string EventNew = "EVENT.NEW";
        public const string EventNewSuccess = "EVENT.NEW.SUCCESS";
    }
}
