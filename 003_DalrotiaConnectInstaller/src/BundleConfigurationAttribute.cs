/*
 * Declares per-bundle settings on BundleId members: the display name, the products to install, the
 * license type and the HTML pages shown at each stage.
 */
using System;


namespace Dalrotia.Connect.Installer
{
	public class BundleConfigurationAttribute : Attribute
	{
		public BundleConfigurationAttribute()
		{
			// These page names apply unless a BundleId member overrides them; Name stays null and
			// LicenseType stays Free unless set.
			this.StartPageFile = "index.html";
			this.ProgressPageFile = "installation-progress.html";
			this.FinishSuccessPageFile = "installation-finished-success.html";
			this.FinishErrorPageFile = "installation-finished-error.html";
			this.FinishSkippedPageFile = "installation-finished-skipped.html";
		}

		public string Name { get; set; }

		public AppPrototype[] Products { get; set; }

		public string StartPageFile {get; set; }
		public string ProgressPageFile {get; set; }
		public string FinishSuccessPageFile { get; set; }
		public string FinishErrorPageFile { get; set; }
		public string FinishSkippedPageFile { get; set; }
		public LicenseType LicenseType { get;set;}
	}
}
