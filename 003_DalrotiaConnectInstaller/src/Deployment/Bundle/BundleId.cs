/*
 * Maps each bundle identifier, through a BundleConfiguration attribute, to the product prototypes
 * it deploys; twelve of the fifteen members also fix a license type and three give a display name.
 * Undefined is the zero member, so an unset BundleId falls to it and still names an Antivirus
 * product.
 */
namespace Dalrotia.Connect.Installer.Deployment.Bundle {
	public enum BundleId {
		/// <summary>
		/// Undefined carries the same product list as Av and sets no license type.
		/// </summary>
		[BundleConfiguration(Products = new AppPrototype[] { AppPrototype.Antivirus })]
		Undefined,

		[BundleConfiguration(Products = new AppPrototype[] { AppPrototype.Antivirus })]
		Av,

		[BundleConfiguration(Products = new AppPrototype[] { AppPrototype.Vpn })]
		Vpn,

		/// <summary>
		/// Fass0 is the only member that lists four prototypes, all under a free license.
		/// </summary>
		[BundleConfiguration(Name = "Free Security Suite", 
			Products = new AppPrototype[] { AppPrototype.Antivirus, AppPrototype.Vpn, AppPrototype.SafeSearch, AppPrototype.Abs },
			LicenseType = LicenseType.Free)]
		Fass0,

		[BundleConfiguration(Name = "Dalrotia Prime", 
			Products = new AppPrototype[] { AppPrototype.Antivirus, AppPrototype.Vpn },
			LicenseType = LicenseType.Paid)]
		Aps10,

		/// <summary>
		/// Aps20 has exactly the same configuration as Aps10, so the attributes alone cannot tell
		/// the two apart.
		/// </summary>
		[BundleConfiguration(Name = "Dalrotia Prime", 
			Products = new AppPrototype[] { AppPrototype.Antivirus, AppPrototype.Vpn },
			LicenseType = LicenseType.Paid)]
		Aps20,

		[BundleConfiguration(Products = new AppPrototype[] { AppPrototype.Vpn },
			LicenseType = LicenseType.Paid)]
		Avpa0,

		[BundleConfiguration(Products = new AppPrototype[] { AppPrototype.Vpn },
			LicenseType = LicenseType.Paid)]
		Avpp0,

		/// <summary>
		/// Vpnb0 and Avpn0 are the free VPN-only bundles; Avpa0 and Avpp0 above are the paid ones.
		/// </summary>
		[BundleConfiguration(Products = new AppPrototype[] { AppPrototype.Vpn },
			LicenseType = LicenseType.Free)]
		Vpnb0,

		[BundleConfiguration(Products = new AppPrototype[] { AppPrototype.Vpn },
			LicenseType = LicenseType.Free)]
		Avpn0,

		[BundleConfiguration(Products = new AppPrototype[] { AppPrototype.Antivirus },
			LicenseType = LicenseType.Free)]
		Free0,

		[BundleConfiguration(Products = new AppPrototype[] { AppPrototype.Antivirus },
			LicenseType = LicenseType.Paid)]
		Aapd0,

		[BundleConfiguration(Products = new AppPrototype[] { AppPrototype.Antivirus },
			LicenseType = LicenseType.Paid)]
		Aapp0,

		[BundleConfiguration(Products = new AppPrototype[] { AppPrototype.Antivirus },
			LicenseType = LicenseType.Paid)]
		Aise0,

		[BundleConfiguration(Products = new AppPrototype[] { AppPrototype.Antivirus, AppPrototype.Vpn },
			LicenseType = LicenseType.Paid)]
		Atpp0,
	}
}
