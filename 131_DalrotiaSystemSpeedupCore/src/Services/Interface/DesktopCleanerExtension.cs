namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    // WARNING! Enum entries must be identical to enum AP_PAT_DESKTOP_CLEANER_EXTENSION
    public enum DesktopCleanerExtension
    {
        /// <summary>
        /// Documents is 0 and Images is 1; keep the order in sync with the native side.
        /// </summary>
        Documents,
        Images
    }
}
