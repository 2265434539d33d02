/*
 * An optional tab highlight; any value but None becomes a lowercase display style.
 */
namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public enum TabStyle
    {
        None, Warning, Attention
    }
}
