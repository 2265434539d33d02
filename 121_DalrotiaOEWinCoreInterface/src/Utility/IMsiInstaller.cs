/*
 * Installs a file given as a FileInfo and reports completion or failure through two events.
 */
namespace Dalrotia.OE.WinCore.Interface.Utility
{
    using System;
    using System.IO;

    public interface IMsiInstaller
    {
        event EventHandler InstallationFinished;
        event EventHandler<MsiInstallationFailedEventArgs> InstallationFailed;

        void Install(FileInfo fileInfo);
    }
}
