using System;
using System.Linq;
using Dalrotia.Mixpanel;


namespace Dalrotia.Connect.Installer
{
	public static class BundleResolver
	{
		/// <summary>
		/// Unknown ids resolve to BundleId.Undefined, so this does not fail on bad input.
		/// </summary>
		public static BundleInfo ResolveBundle(string bundleIdString)
		{
			var bundleId = ResolveBundleId(bundleIdString);
			var bundleInfoAttribute = bundleId.GetAttribute<BundleConfigurationAttribute>();

			var products = bundleInfoAttribute.Products.Select(p => AppInfo.CreateFromPrototype(p, bundleInfoAttribute.LicenseType));
			return new BundleInfo(bundleId, bundleInfoAttribute.Name, products.ToList<IAppInfo>());
		}

		public static BundleConfigurationAttribute ResolveBundleConfiguration(string bundleIdString)
		{
			var bundleId = ResolveBundleId(bundleIdString);
			return bundleId.GetAttribute<BundleConfigurationAttribute>();
		}

		public static BundleId ResolveBundleId(string bundleIdString)
		{
			// Try to parse the string, on success result, on error default value is passed
			BundleId result;
			// TryParse also accepts numeric strings, such as "2" for Aps10, and numbers not
			// defined in the enum; those fall back to Undefined as well.
			if (!Enum.TryParse(bundleIdString, true, out result) || !Enum.IsDefined(typeof(BundleId), result))
			{
				result = BundleId.Undefined;
			}

			return result;
		}
	}
}
