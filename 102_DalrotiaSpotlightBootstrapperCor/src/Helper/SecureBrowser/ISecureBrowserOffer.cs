namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser
{
    /// <summary>
    /// Tells whether the secure browser offer is enabled.
    /// </summary>
    public interface ISecureBrowserOffer
    {
        bool IsEnabled { get; }
    }
}
