/*
 * Applies a product license, reporting progress through ProgressChanged and the outcome through
 * Finished.
 */
using System;
using Dalrotia.Connect.Installer.Deployment.App;

namespace Dalrotia.Connect.Installer.Deployment.Licensing
{
    public interface ILicenseApplier
    {
        event EventHandler<ProgressEventArgs> ProgressChanged;

        event EventHandler<ApplyLicenseFinishedEventArgs> Finished;

        void Apply();
    }
}
