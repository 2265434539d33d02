/*
 * Sends a payload of any class type through Track.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Aarrr
{
    internal interface IAarrrClient
    {
        void Track<T>(T payload)
            where T : class;
    }
}
