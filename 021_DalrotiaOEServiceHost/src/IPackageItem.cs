/*
 * Describes one package to download and install: its source URI, license key and email, installer
 * file name and arguments, service id, start behavior, public keys, expected extension, custom
 * installer, return-code actions and installer monitor.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IPackageItem
    {
        Uri DownloadUri { get; set; }

        string LicenseKey { get; set; }

        string Email { get; set; }

        String InstallFileName { get; set; }

        string CommandLineParameters { get; set; }

        string ServiceId { get; set; }

        ProcessStartBehavior ProcessStartBehavior { get; set; }

        List<string> PublicKeys { get; set; }

        Extension ExpectedFileNameExtension { get; set; }

        ICustomInstaller CustomInstaller { get; set; }

        List<ReturnCodeAction> ReturnCodeActions { get; set; }

        IServiceInstallerMonitor ServiceInstallerMonitor { get; set; }
    }
}
