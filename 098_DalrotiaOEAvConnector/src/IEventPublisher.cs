/*
 * Lets callers start a catch-up publish of events not yet sent.
 */
namespace Dalrotia.OE.AvConnector
{
    public interface IEventPublisher
    {
        void PublishExistingEventsAsync();
    }
}
