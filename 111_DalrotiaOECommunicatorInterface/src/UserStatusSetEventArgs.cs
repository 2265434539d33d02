using System;

namespace Dalrotia.OE.Communicator.Interface
{
    /// <summary>
    /// Inactive is the default value (0) of the enum.
    /// </summary>
    public enum UserStatus { Inactive, Active }

    public class UserStatusSetEventArgs : EventArgs
    {
        /// <summary>
        /// The SID may be null when the status is Inactive.
        /// </summary>
        public UserStatusSetEventArgs(UserStatus newStatus, string activeWindowsUserSid)
        {
            NewStatus = newStatus;
            ActiveWindowsUserSid = activeWindowsUserSid;
        }

        public UserStatus NewStatus { get; private set; }

        /// <summary>
        /// SID of the logged on Windows user. Can be <c>null</c> if <see cref="NewStatus"/> is <see cref="UserStatus.Inactive"/>.
        /// </summary>
        public string ActiveWindowsUserSid { get; private set; }
    }
}
