namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Exposes the SetupVariant of the setup, either regular or store.
    /// </summary>
    public interface ISetupVariantProvider
    {
        SetupVariant SetupVariant { get; }
    }
}
