/*
 * Immutable detection settings that name a browser extension by its id and the browser it belongs
 * to.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class BrowserExtensionDetectionInfo : DetectionInfo
    {
        public BrowserExtensionDetectionInfo(string extensionId, Browser browser)
        {
            ExtensionId = extensionId;
            Browser = browser;
        }

        public string ExtensionId { get; }
        public Browser Browser { get; }
    }
}
