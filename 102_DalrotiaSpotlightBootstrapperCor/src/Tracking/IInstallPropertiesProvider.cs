namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking
{
    using System.Collections.Generic;

    /// <summary>
    /// Returns the dictionaries of tracking properties for the start and the end of an install.
    /// </summary>
    public interface IInstallPropertiesProvider
    {
        IDictionary<string, object> GetStartProperties();

        IDictionary<string, object> GetEndProperties();
    }
}
