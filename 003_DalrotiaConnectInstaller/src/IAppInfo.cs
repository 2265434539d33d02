/*
 * Describes an installable app by its identifiers, display text, icon and download locations, and
 * offers a check for whether it is installed.
 */
using Dalrotia.Connect.Installer;
using System;

namespace Dalrotia.Connect.Installer
{
    public interface IAppInfo
    {
        string BundleId { get; }
        AppPrototype Prototype { get; }
        string DisplayName { get; }
        string Marketingtext { get; }
        Uri IconGrey { get; }
        Uri DownloadUri { get; }
        Uri BetaDownloadUri { get; }
        bool IsInstalled();
    }
}
