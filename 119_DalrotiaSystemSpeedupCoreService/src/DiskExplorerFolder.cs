using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// List of folders inside the top panel of the Disk Custodian.
    /// </summary>
    [Serializable]
    public enum DiskExplorerFolder
    {
        /// <summary>
        /// Explicit numbers keep stored values stable. Do not renumber existing entries.
        /// </summary>
        Desktop     = 0,
        MyDocuments = 1,
        MyMusic     = 2,
        MyPictures  = 3,
        MyVideos    = 4,
        Downloads   = 5,
        // used by the host services (095), declared nowhere
        Documents = MyDocuments,
        Music = MyMusic,
        Pictures = MyPictures,
        Videos = MyVideos,
        // used by the view models (140)
        My_Videos = MyVideos,
        LocalDisk = 6
    }
}
