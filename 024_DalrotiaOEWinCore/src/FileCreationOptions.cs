using System;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Options to influence file creation to fit certain needs
    /// </summary>
    [Flags]
    public enum FileCreationOptions
    {
        /// <summary>
        /// no options were active
        /// </summary>
        None = 0,

        /// <summary>
        /// if this option is set the current user will not have access to the file afterwards
        /// </summary>
        RemoveUserRights = 0x01
    }
}
