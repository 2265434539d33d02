/*
 * Creates the browser product info for a user SID. It picks the Firefox or Chrome implementation
 * by which of their interfaces the requested type T implements, and throws InvalidTypeException
 * for any other T.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    [Export(typeof(IProductInfoFactory))]
    public class ProductInfoFactory : IProductInfoFactory
    {
        private readonly ISystemIOWrapper systemIoWrapper;

        [ImportingConstructor]
        public ProductInfoFactory(ISystemIOWrapper systemIoWrapper)
        {
            this.systemIoWrapper = systemIoWrapper;
        }

        public T Create<T>(string userSid) where T : class, IBrowserProductInfo
        {
            if (typeof(IFirefoxProductInfo).IsAssignableFrom(typeof(T)))
            {
                // Firefox is tested first. The as cast returns null if the created object is not a
                // T.
                return new FirefoxProductInfo(systemIoWrapper, userSid) as T;
            }

            if (typeof(IChromeProductInfo).IsAssignableFrom(typeof(T)))
            {
                return new ChromeProductInfo(systemIoWrapper, userSid) as T;
            }

            throw new InvalidTypeException<T>();
        }
    }
}
