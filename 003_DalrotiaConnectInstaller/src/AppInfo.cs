/*
 * Describes an installable app (bundle id, production and testing package URIs, display name,
 * marketing text and grey icon), built only through CreateFromPrototype, which maps each
 * AppPrototype to fixed values and the license type to a name prefix or suffix. IsInstalled asks
 * the macOS workspace where the app with that bundle id lives.
 */
using System;
using Foundation;
using AppKit;


namespace Dalrotia.Connect.Installer
{
	public class AppInfo : IAppInfo
	{
		private AppInfo(AppPrototype prototype, string bundleId, Uri downloadUri, Uri betaDownloadUri, string displayName, string marketingText, Uri iconGrey)
		{
			this.Prototype = prototype;
			this.BundleId = bundleId;
			this.DownloadUri = downloadUri;
			this.BetaDownloadUri = betaDownloadUri;
			this.DisplayName = displayName;
			this.Marketingtext = marketingText;
			this.IconGrey = iconGrey;
		}

		public string BundleId
		{
			get;
			private set;
		}

		public AppPrototype Prototype
		{
			get;
			private set;
		}

		public Uri DownloadUri
		{
			get;
			private set;
		}

		public Uri BetaDownloadUri
		{
			get;
			private set;
		}

		public string DisplayName
		{
			get;
			private set;
		}

		public string Marketingtext
		{
			get;
			private set;
		}

		public Uri IconGrey
		{
			get;
			private set;
		}

		public bool IsInstalled()
		{
			// Additional check for current session only, because during installation resources are mounted from temp folder.
			NSUrl appUrl = NSWorkspace.SharedWorkspace.UrlForApplication(this.BundleId);
			// An app found only under /Volumes/ is not reported as installed; no URL, or a URL
			// that is not a file URL, also gives false.
			if (appUrl != null && appUrl.IsFileUrl && !appUrl.Path.StartsWith("/Volumes/", StringComparison.InvariantCulture))
			{
				return true;
			}

			return false;
		}

		public static IAppInfo CreateFromPrototype(AppPrototype prototype)
		{
			// Defaults to LicenseType.Free, so display names come out with the "Free " prefix.
			return CreateFromPrototype(prototype, LicenseType.Free);
		}

		public static IAppInfo CreateFromPrototype(AppPrototype prototype, LicenseType licenseType)
		{
			switch (prototype)
			{
				case AppPrototype.Antivirus:
					return new AppInfo(
						AppPrototype.Antivirus,  
						"com.dalrotia.controlcenter",
						// PROD URL
						new Uri("https://install.example/package/wks/osx/int/pecl/Antivirus.pkg"),
						// TESTING URL
						new Uri("https://install-qa.example/package/wks/osx/int/pecl/Antivirus.pkg"),
						GetDisplayName("Antivirus", licenseType),
						GetMarketingText(AppPrototype.Antivirus),
						new Uri("images/apps/antivirus-grey.png", UriKind.Relative)
					);

				case AppPrototype.Vpn:
					return new AppInfo(
						AppPrototype.Vpn,  
						"com.dalrotia.macvpn",
						// PROD URL
						new Uri("https://install.example/package/vpn/osx/int/vpn.pkg"),
						// TESTING URL
						new Uri("https://install-qa.example/package/vpn/osx/int/vpn.pkg"),
						GetDisplayName("Phantom VPN", licenseType),
						GetMarketingText(AppPrototype.Vpn),
						new Uri("images/apps/vpn-grey.png", UriKind.Relative)
					);

				default:
					// Any AppPrototype value without a case, including an integer cast to the
					// enum, ends here.
					throw new ApplicationException(string.Format("Unknown prototype {0}", prototype));
			}
		}

		/// <summary>
		/// Free gives "Free " + name and any other license gives name + " Pro"; for example
		/// "Antivirus" becomes "Free Antivirus" or "Antivirus Pro".
		/// </summary>
		private static string GetDisplayName(string name, LicenseType licenseType)
		{
			if (licenseType == LicenseType.Free)
			{
				return "Free " + name;
			}
			return name + " Pro";
		}

		private static string GetMarketingText(AppPrototype appPrototype)
		{
			// The resource key is the enum name plus a suffix, e.g. "VpnMarketingText"; a missing
			// key yields null.
			return Resources.ResourceManager.GetString(appPrototype + "MarketingText");
		}
	}
}
