/*
 * Exposes localized installer texts from the embedded resources named
 * "Dalrotia.Connect.Installer.Resources". Each property looks up the key equal to its own name in
 * the current UI culture, falling back to the neutral resources. A key missing from the resources
 * yields null, so a property renamed without its resource entry silently returns null.
 */
using System.Resources;

namespace Dalrotia.Connect.Installer
{
    /// <summary>The texts of Resources.resx, in the current UI culture.</summary>
    public static class Resources
    {
        /// <summary>
        /// Created once; the base name must match the embedded resource's full name, or every
        /// lookup throws MissingManifestResourceException.
        /// </summary>
        public static ResourceManager ResourceManager { get; } =
            new ResourceManager("Dalrotia.Connect.Installer.Resources", typeof(Resources).Assembly);

        public static string WindowTitle => ResourceManager.GetString(nameof(WindowTitle));
        public static string CredentialsDialogText => ResourceManager.GetString(nameof(CredentialsDialogText));
        public static string ProgressBarTitleDownloadPending => ResourceManager.GetString(nameof(ProgressBarTitleDownloadPending));
        public static string ProgressBarTitleDownloading => ResourceManager.GetString(nameof(ProgressBarTitleDownloading));
        public static string ProgressBarTitleSecondsLeft => ResourceManager.GetString(nameof(ProgressBarTitleSecondsLeft));
        public static string ProgressBarTitleInstalling => ResourceManager.GetString(nameof(ProgressBarTitleInstalling));
        public static string ProgressBarTitleApplyingLicense => ResourceManager.GetString(nameof(ProgressBarTitleApplyingLicense));
    }
}
