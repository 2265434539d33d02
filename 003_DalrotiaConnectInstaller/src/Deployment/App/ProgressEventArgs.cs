/*
 * Carries a progress value as a float; AppDeployment truncates it to an int for its stored
 * percentage.
 */
using System;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(float progress)
        {
            Progress = progress;
        }

        public float Progress { get; }
    }
}
