namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    /// <summary>
    /// Each value pairs a connection kind (local or removable) with a media kind (HDD or SSD), one
    /// per combination.
    /// </summary>
    public enum DefragmenterDriveItemType
    {
        /// <summary>
        /// Local HDD
        /// </summary>
        LocalHdd,
        /// <summary>
        /// Local SSD
        /// </summary>
        LocalSsd,
        /// <summary>
        /// Removable HDD
        /// </summary>
        RemovableHdd,
        /// <summary>
        /// Removable SSD
        /// </summary>
        RemovableSsd,
        // the names DefragmenterDriveItem uses
        Local_HDD = LocalHdd,
        Local_SSD = LocalSsd,
        Removable_HDD = RemovableHdd,
        Removable_SSD = RemovableSsd,
    }
}
