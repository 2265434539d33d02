namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Contains the keys for the settings managed by the Desktop Cleaner
    /// </summary>
    public static class DesktopCleanerKeys
    {
        #region "Memeber vars"
        /// <summary>
        /// Settings key names. Changing a value orphans saved settings.
        /// </summary>
        public const string AccessedDaysOld        = "AccessedDaysOld";
        public const string CreatedDaysOld         = "CreatedDaysOld";
        public const string ShellContextMenu       = "ShellContextMenu";
        public const string CustomBackupFolder     = "CustomBackupFolder";
        public const string CustomBackupFolderName = "CustomBackupFolderName";
        #endregion
    }
}
