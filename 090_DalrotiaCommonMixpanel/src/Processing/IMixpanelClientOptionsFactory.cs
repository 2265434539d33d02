using Dalrotia.Common.Mixpanel.Mixpanel.NET;

namespace Dalrotia.Common.Mixpanel.Processing
{
    /// <summary>
    /// Creator of mixpanel client options
    /// </summary>
    public interface IMixpanelClientOptionsFactory
    {
        /// <summary>
        /// Creates new mixpanel client options.
        /// </summary>
        /// <returns>Mixpanel client options.</returns>
        MixpanelClientOptions Create();
    }
}
