/*
 * Declares two enums: known download sources and license types.
 */
namespace Dalrotia.Connect.Installer
{
	public enum KnownDownloadSources
	{
		Ihp,
		Bc,
    }

	public enum LicenseType
	{
		Free,
		Paid,
    }
}
