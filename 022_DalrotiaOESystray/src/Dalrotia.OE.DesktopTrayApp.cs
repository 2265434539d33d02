namespace Dalrotia.OE.Systray
{
    using System;

    /// <summary>
    /// Provides an interface for checking the application start.
    /// </summary>
    public interface IAfterInstallationStatusProvider
    {
        /// <summary>
        /// Occurs when [on after installation].
        /// </summary>
        event EventHandler OnAfterInstallation;

        /// <summary>
        /// Queries for presence of the after-install message, asynchronously.
        /// </summary>
        void QueryAsync();
    }

    /// <summary>
    /// Describes the class that monitors the window messages.
    /// </summary>
    public interface ISessionMonitor
    {
        /// <summary>
        /// Received if a windows message is received.
        /// </summary>
        event SessionChangedEventHandler SessionChanged;
    }

    /// <summary>
    /// Defines the available windows session message types.
    /// </summary>
    public enum WTSMessage
    {
        /// <summary>
        /// The WTS_CONSOLE_CONNECT
        /// </summary>
        WTS_CONSOLE_CONNECT = 0x1,

        /// <summary>
        /// The WTS_CONSOLE_DISCONNECT
        /// </summary>
        WTS_CONSOLE_DISCONNECT,

        /// <summary>
        /// The WTS_REMOTE_CONNECT
        /// </summary>
        WTS_REMOTE_CONNECT,

        /// <summary>
        /// The WTS_REMOTE_DISCONNECT
        /// </summary>
        WTS_REMOTE_DISCONNECT,

        /// <summary>
        /// The WTS_SESSION_LOGON
        /// </summary>
        WTS_SESSION_LOGON,

        /// <summary>
        /// The WTS_SESSION_LOGOFF
        /// </summary>
        WTS_SESSION_LOGOFF,

        /// <summary>
        /// The WTS_SESSION_LOCK
        /// </summary>
        WTS_SESSION_LOCK,

        /// <summary>
        /// The WTS_SESSION_UNLOCK
        /// </summary>
        WTS_SESSION_UNLOCK,

        /// <summary>
        /// The WTS_SESSION_REMOTE_CONTROL
        /// </summary>
        WTS_SESSION_REMOTE_CONTROL
    }

    /// <summary>
    /// Delegate to handle windows session notification messages.
    /// </summary>
    /// <param name="sender">The sender instance.</param>
    /// <param name="e">The arguments that contain the session message.</param>
    public delegate void SessionChangedEventHandler(object sender, WinCore.Interface.EventArgs<WTSMessage> e);
}
