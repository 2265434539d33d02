namespace Dalrotia.OE.UiCore
{
  /// <summary>
  /// Directory item types.
  /// </summary>
  public enum DirectoryItemType
  {
    /// <summary>
    /// MyComputer
    /// </summary>
    MyComputer,

    /// <summary>
    /// Folder
    /// </summary>
    Folder,

    /// <summary>
    /// HardDrive
    /// </summary>
    HardDrive,

    /// <summary>
    /// MyContacts
    /// </summary>
    MyContacts,

    /// <summary>
    /// MyDesktop
    /// </summary>
    MyDesktop,

    /// <summary>
    /// MyDocuments
    /// </summary>
    MyDocuments,

    /// <summary>
    /// MyDownloads
    /// </summary>
    MyDownloads,

    /// <summary>
    /// MyMusic
    /// </summary>
    MyMusic,

    /// <summary>
    /// MyOneDrive
    /// </summary>
    MyOneDrive,

    /// <summary>
    /// MyPictures
    /// </summary>
    MyPictures,

    /// <summary>
    /// MyVideos
    /// </summary>
    MyVideos,

    /// <summary>
    /// NetworkDrive
    /// </summary>
    NetworkDrive,

    /// <summary>
    /// OperatingSystemDrive
    /// </summary>
    OperatingSystemDrive,

    /// <summary>
    /// OpticalDrive
    /// </summary>
    OpticalDrive,

    /// <summary>
    /// Person
    /// </summary>
    Person,

    /// <summary>
    /// MyFavorites
    /// </summary>
    MyFavorites,

    /// <summary>
    /// MyLinks
    /// </summary>
    MyLinks,

    /// <summary>
    /// My SavedGames
    /// </summary>
    MySavedGames,

    /// <summary>
    /// My SavedSearches
    /// </summary>
    MySavedSearches,

    /// <summary>
    /// Drive was identified, but it is a network drive which is not connected
    /// </summary>
    NetworkDriveNotConnected,

    /// <summary>
    /// Drive could not be identified
    /// </summary>
    UnknownDrive
  }
}
