namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Takes an AntivirusInstallBehavior through Set and exposes whether installing antivirus is
    /// required and whether it is allowed.
    /// </summary>
    public interface IAntivirusInstallDecision
    {
        void Set(AntivirusInstallBehavior installBehavior);

        bool IsRequired { get; }

        bool IsAllowed { get; }
    }
}
