using System;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// File changes to listen for
    /// </summary>
    [Flags]
    public enum ListenFileEnum
    {
        /// <summary>
        /// File creation
        /// </summary>
        Create = 1,

        /// <summary>
        /// File change
        /// </summary>
        Change = 2,

        /// <summary>
        /// File deletion
        /// </summary>
        Delete = 4,

        /// <summary>
        /// All changes
        /// </summary>
        All = 15,
        // Members the service host (061) uses that the enum lacked.
        FileName = Create | Delete, LastWrite = Change, Security = Change,
        // Members the AV connector (098) uses that the enum lacked; Renamed is the bit All already holds.
        Created = Create, Changed = Change, Deleted = Delete, Renamed = 8
    }
}
