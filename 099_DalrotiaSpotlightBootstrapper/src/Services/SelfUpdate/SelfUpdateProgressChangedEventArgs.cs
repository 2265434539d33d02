/*
 * Carries the self-update download progress as forwarded by the service.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Services.SelfUpdate
{
    public class SelfUpdateProgressChangedEventArgs : EventArgs
    {
        public SelfUpdateProgressChangedEventArgs(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; }
    }
}
