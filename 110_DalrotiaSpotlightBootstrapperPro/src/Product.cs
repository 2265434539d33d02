/*
 * Supplies this product's fixed company, product and systray auto-start task names, exported to
 * DryIoc as the IProduct implementation.
 */
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.ProductLabel.Common.Interfaces;

namespace Dalrotia.Spotlight.Bootstrapper.ProductLabel.Dalrotia
{
    [ExportEx(typeof(IProduct))]
    public class Product : IProduct
    {
        public string CompanyName { get { return "Dalrotia"; } }
        public string ProductName { get { return "Security"; } }
        /// <summary>
        /// A constant string, returned unchanged on every read.
        /// </summary>
        public string InstallerSystrayAutoStartTask { get { return "Dalrotia_Security_Systray"; } }
    }
}
