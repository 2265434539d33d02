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
        All = 15
    }
}
