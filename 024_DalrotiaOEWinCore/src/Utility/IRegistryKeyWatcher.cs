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
