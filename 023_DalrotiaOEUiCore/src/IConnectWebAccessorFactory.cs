/*
 * Hands out an IConnectWebAccessor picked by a section name string.
 */
namespace Dalrotia.OE.UiCore
{
    public interface IConnectWebAccessorFactory
    {
        IConnectWebAccessor GetAccessor(string section);
    }
}
