/*
 * Kinds of tab action; the factory shown here only uses Content.
 */
namespace Dalrotia.OE.ServiceHost
{
    public enum UiTabActionType
    {
        None, Uri, Content
    }
}
