/*
 * Watches one registry key: Initialize names the hive and key path, Start and Stop switch watching
 * on and off, and KeyChanged or KeyDataChanged report changes.
 */
using System;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Abstraction of a RegistryKey watcher
    /// </summary>
    public interface IRegistryKeyWatcher : IDisposable
    {
        /// <summary>
        /// Event is raised when the watched key have been changed
        /// </summary>
        event EventHandler KeyChanged;

        // The older form SecureBackupConnector uses: set the key, then get KeyDataChanged.
        event EventHandler KeyDataChanged;

        /// <summary>
        /// Takes the hive and the key path beneath it, for example a path under LocalMachine.
        /// </summary>
        void Initialize(Microsoft.Win32.RegistryHive registryHive, string registryKey);

        /// <summary>
        /// Starts the watcher
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the watcher
        /// </summary>
        void Stop();
    }
}
