/*
 * Carries one service identifier together with the extension list reported for it in each
 * ExtensionsChanged notification.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.BrowserExtension
{
    public class BrowserExtensonsChangedEventArgs : EventArgs
    {
        public BrowserExtensonsChangedEventArgs(string serviceIdentifier, List<ExtensionInfo> extensionInfo)
        {
            ServiceIdentifier = serviceIdentifier;
            ExtensionInfo = extensionInfo;
        }

        public string ServiceIdentifier { get; set; }

        /// <summary>
        /// This list is empty after the last extension of the service has been removed.
        /// </summary>
        public List<ExtensionInfo> ExtensionInfo { get; set; }
    }
}
