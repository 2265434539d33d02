namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Reads a feature flag by name with a fallback default, and can enable or clear it.
    /// </summary>
    public interface IFeature
    {
        bool IsEnabled(string featureName, bool defaultValue);

        void Enable(string featureName);
        
        void Clear(string featureName);
    }
}
