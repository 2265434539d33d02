/*
 * Base for all messages; its protected constructor allows only derived instances.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Services.Messaging
{
    public abstract class Message
    {
        protected Message()
        {
        }
    }
}
