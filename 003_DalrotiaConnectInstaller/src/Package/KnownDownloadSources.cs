/*
 * Download sources known to the package code; Ihp is the zero member and so the default.
 */
namespace Dalrotia.Connect.Installer.Package {
	public enum KnownDownloadSources {
		Ihp,
		Bc
	}
}
