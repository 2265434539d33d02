/*
 * Changes the license type of a component given by its code.
 */
namespace Dalrotia.OE.MiniGui
{
    public interface ILicenseChangeHandler
    {
        void ChangeLicense(string componentCode, string licenseType);
    }
}
