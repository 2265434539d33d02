/*
 * Keeps the Chrome and Firefox product information and data storage passed to the constructor, and
 * supplies two helpers on demand: default-browser information and a process wrapper. Each helper
 * is created on first read and then reused, unless a value is assigned through its setter
 * beforehand.
 */
namespace Dalrotia.OE.BrowserExtensionConnector
{
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    public sealed class AbsCompatibleBrowser : IAbsCompatibleBrowser
    {
        private readonly IChromeProductInfo chromeProductInfo;

        private readonly IFirefoxProductInfo firefoxProductInfo;

        private readonly Dalrotia.OE.WinCore.IDataStorage dataStorage;

        private Dalrotia.OE.WinCore.Interface.IProcess processWatcher;

        private Dalrotia.OE.WinCore.Utility.IDefaultBrowserInfo defaultBrowserInfo;

        public AbsCompatibleBrowser(
           IChromeProductInfo chromeProductInfo, 
            IFirefoxProductInfo firefoxProductInfo,
            Dalrotia.OE.WinCore.IDataStorage dataStorage)
        {
            this.chromeProductInfo = chromeProductInfo;
            this.firefoxProductInfo = firefoxProductInfo;
            this.dataStorage = dataStorage;
        }

        internal Dalrotia.OE.WinCore.Utility.IDefaultBrowserInfo DefaultBrowserInfo
        {
            get
            {
                // The first read stores DefaultBrowser.Instance in the field. Assigning null
                // through the setter makes the next read fall back to that value again.
                return this.defaultBrowserInfo ?? (this.defaultBrowserInfo = Dalrotia.OE.WinCore.Utility.DefaultBrowser.Instance);
            }

            set
            {
                this.defaultBrowserInfo = value;
            }
        }

        internal Dalrotia.OE.WinCore.Interface.IProcess ProcessWrapper
        {
            get
            {
                // The first read creates one ProcessWrapper, and later reads return the same
                // object. Setting null causes a new one to be created on the next read.
                return this.processWatcher ?? (this.processWatcher = new Dalrotia.OE.WinCore.ProcessWrapper());
            }

            set
            {
                this.processWatcher = value;
            }
        }
    }
}
