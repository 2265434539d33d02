/*
 * Declares a factory that builds a browser product info type for a given user SID.
 */
namespace Dalrotia.OE.BrowserExtensionConnector
{
    public interface IProductInfoFactory
    {
        T Create<T>(string userSid) where T : class, IBrowserProductInfo;
    }
}
