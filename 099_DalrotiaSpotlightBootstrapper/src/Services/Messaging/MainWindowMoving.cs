/*
 * Message type with no payload, delivered to subscribers of exactly this type.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Services.Messaging
{
    public class MainWindowMoving : Message
    {
    }
}
