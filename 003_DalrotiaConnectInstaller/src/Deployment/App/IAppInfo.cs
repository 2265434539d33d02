/*
 * Extends product info with an app's bundle id and its release and beta download URIs.
 */
using System;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public interface IAppInfo : IProductInfo
    {
        string BundleId { get; }
        Uri DownloadUri { get; }
        Uri BetaDownloadUri { get; }
    }
}
