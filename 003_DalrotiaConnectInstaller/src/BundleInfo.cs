/*
 * Describes a bundle: its id, its display name and the ordered list of products that
 * BundleDeployment deploys. Products is the only property that can be replaced after construction.
 */
using System.Collections.Generic;

namespace Dalrotia.Connect.Installer
{
    public class BundleInfo
    {
        public BundleInfo(
            BundleId bundleId,
            string bundleName,
            IList<IAppInfo> products)
        {
            this.BundleId = bundleId;
            this.Products = products;
            this.Name = bundleName;
        }

        public IList<IAppInfo> Products { get; set; }

        public BundleId BundleId { get; private set; }

        public string Name { get; private set; }
    }
}
