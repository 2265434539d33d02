/*
 * Changes the license type of a component identified by a code string.
 */
namespace Dalrotia.OE.UiCore
{
	public interface ILicenseChangeHandler
	{
		void ChangeLicense(string componentCode, string licenseType);
	}
}
