namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Exposes a SetupFileNameInfo for the setup file name.
    /// </summary>
    public interface ISetupFileNameInfoProvider
    {
        SetupFileNameInfo SetupFileNameInfo { get; }
    }
}
