using Dalrotia.Connect.Installer.Deployment.Bundle;
using Dalrotia.Connect.Installer.REST.Models;

namespace Dalrotia.Connect.Installer
{
    /// <summary>
    /// Names the page file of a view in the bundle's Ui folder: the ViewConfiguration's PageFile,
    /// else the view's name, with "App" pages for a single app and "Bundle" pages for a bundle.
    /// </summary>
    public class ViewResolver
    {
        private readonly BundleInfo bundle;

        public ViewResolver(BundleInfo bundle)
        {
            this.bundle = bundle;
        }

        public string GetViewPageFile(ViewId viewId)
        {
            var pageFile = viewId.GetAttribute<ViewConfigurationAttribute>()?.PageFile;
            return pageFile ?? $"{viewId}{(bundle.Type == AppType.App ? "App" : "Bundle")}.html";
        }
    }
}
