/*
 * Asks the macOS workspace where the application with a bundle id lives. It counts as installed
 * only when that is a file path outside /Volumes/, where mounted volumes appear.
 */
using System;
using AppKit;
using Foundation;
using Dalrotia.Connect.Installer.REST;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public class DefaultInstallStateProvider : IInstallStateProvider
    {
        public bool IsInstalled(string bundleId)
        {
            var path = GetPath(bundleId);

            var ur = NSWorkspace.SharedWorkspace.UrlForApplication(bundleId);
            return path != null && !path.StartsWith("/Volumes/", StringComparison.InvariantCulture);
        }

        public string GetPath(string bundleId)
        {
            var app = NSWorkspace.SharedWorkspace.UrlForApplication(bundleId);
            // A non-file URL yields null, the same as an unknown bundle id.
            if (app != null && app.IsFileUrl)
            {
                return app.Path;
            }

            return null;
        }
    }
}
