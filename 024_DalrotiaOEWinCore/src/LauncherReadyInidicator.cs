using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Sets a flag to express that the launcher is ready to handle requests
    /// </summary>    
    public class LauncherReadyInidicator : ILauncherReadyInidicator, IDisposable
    {
        private readonly ReadyIndicator readyIndicator;
        private bool disposed;

        public LauncherReadyInidicator()
        {
            // The "Global\" prefix makes the flag visible across all sessions, so processes in
            // other sessions see the same ready state.
            readyIndicator = new ReadyIndicator("Global" + @"\" + "DalrotiaLauncherIsReady");
        }

        /// <summary>
        /// Sets the launcher ready flag to ready
        /// </summary>       
        public void SetReady()
        {
            readyIndicator.SetReady();
        }

        /// <summary>
        /// Returns if the launcher ready flag is set to ready
        /// </summary>
        public bool IsReady()
        {
            return readyIndicator.IsReady();
        }

        public void Dispose()
        {
            Dispose(true);
            // No finalizer work remains once the indicator is released.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose call releases the indicator; repeated calls do nothing after
        /// the first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    readyIndicator.Dispose();
                }

                disposed = true;
            }
        }
    }
}
