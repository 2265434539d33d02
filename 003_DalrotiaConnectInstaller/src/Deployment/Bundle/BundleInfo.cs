/*
 * Holds a bundle's id, display name, type and the product infos to deploy. Id and name are fixed
 * after construction, while products and type can be replaced.
 */
using System.Collections.Generic;
using Dalrotia.Connect.Installer.REST.Models;

namespace Dalrotia.Connect.Installer.Deployment.Bundle
{
    public class BundleInfo
    {
        public string BundleId { get; }

        public string Name { get; }

        public IList<IProductInfo> Products { get; set; }

        public AppType Type { get; set; }

        public BundleInfo(string bundleId, string bundleName, AppType type, IList<IProductInfo> products)
        {
            BundleId = bundleId;
            Products = products;
            Name = bundleName;
            Type = type;
        }
    }
}
