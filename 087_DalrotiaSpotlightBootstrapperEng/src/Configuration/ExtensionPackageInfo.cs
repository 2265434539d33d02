/*
 * Package settings for a browser extension, given by browser and extension id.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class ExtensionPackageInfo : PackageInfo
    {
        public Browser Browser { get; set; }
        public string ExtensionId { get; set; }
    }
}
