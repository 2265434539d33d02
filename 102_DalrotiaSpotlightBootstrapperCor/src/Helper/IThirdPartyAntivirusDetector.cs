namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    using System.Collections.Generic;

    /// <summary>
    /// Tells whether any third-party antivirus is installed and lists the names of those it found.
    /// </summary>
    public interface IThirdPartyAntivirusDetector
    {
        bool IsInstalled();

        IEnumerable<string> GetInstalledAntivirusNames();
    }
}
