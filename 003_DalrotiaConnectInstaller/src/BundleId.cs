/*
 * Lists the known bundles, each tagged with a BundleConfigurationAttribute that BundleResolver
 * reads to pick the products, license type and pages. The explicit numbers matter because
 * ResolveBundleId also accepts numeric strings, and an unknown or undefined value falls back to
 * Undefined, whose configuration lists Antivirus alone with the default pages.
 */
namespace Dalrotia.Connect.Installer
{
	/// <summary>
	/// Aps10 and Aps20 carry identical configuration, so they differ only in their name and number.
	/// </summary>
	public enum BundleId
	{
		/// <summary>
		/// Undefined bundle
		/// </summary>
		[BundleConfiguration(
			Products = new[] { AppPrototype.Antivirus }
		)]
		Undefined = 0,

		/// <summary>
		/// Free Dalrotia Security Suite bundle
		/// </summary>
		[BundleConfiguration(
			Name = "Free Security Suite",
			Products = new[] { AppPrototype.Antivirus, AppPrototype.Vpn },
			ProgressPageFile = "installation-progress-bundle.html",
			LicenseType = LicenseType.Free
		)]
		Fass0 = 1,

		/// <summary>
		/// Dalrotia Prime bundle
		/// </summary>
		[BundleConfiguration(
			Name = "Dalrotia Prime",
			Products = new[] { AppPrototype.Antivirus, AppPrototype.Vpn },
			ProgressPageFile = "installation-progress-bundle.html",
			FinishSuccessPageFile = "installation-finished-success-prime.html",
			FinishSkippedPageFile = "installation-finished-skipped-prime.html",
			LicenseType = LicenseType.Paid
		)]
		Aps10 = 2,

		/// <summary>
		/// Dalrotia Prime V2 test bundle
		/// </summary>
		[BundleConfiguration(
			Name = "Dalrotia Prime",
			Products = new[] { AppPrototype.Antivirus, AppPrototype.Vpn },
			ProgressPageFile = "installation-progress-bundle.html",
			FinishSuccessPageFile = "installation-finished-success-prime.html",
			FinishSkippedPageFile = "installation-finished-skipped-prime.html",
			LicenseType = LicenseType.Paid
		)]
		Aps20 = 3
	}
}
