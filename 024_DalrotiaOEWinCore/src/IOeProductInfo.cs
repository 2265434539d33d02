/*
 * Declares product installation facts: the current and previous version, the install, app-data and
 * temp directories, culture and partner ID. The MakeFullPathIn methods each take a sub-path
 * relative to one of these directories, and CreateAppDataDirectory creates the app-data directory.
 */
using System;
using System.Globalization;

namespace Dalrotia.OE.WinCore
{
    public interface IOeProductInfo
    {
        string VersionFilePath { get; }
        string TempDirectory { get; }
        string InstallationPath { get; }
        string ManagedServicesRegKey { get; }
        string AppDataDirectory { get; }
        Version Version { get; }
        Version PreviousVersion { get; set; }
        bool IsJustInstalled { get; }
        CultureInfo Culture { get; }
        string PartnerId { get; }
        Version CurrentVersion { get; }
        bool IsMasterLauncher { get; }

        string MakeFullPathInInstallationDirectory(string subPath);
        string MakeFullPathInAppDataDirectory(string subPath);
        string MakeFullPathInTempDirectory(string subPath);
        void CreateAppDataDirectory();
    }
}
