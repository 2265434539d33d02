/*
 * Host side, which adds Init, UpdateAmeStatus and ValidateLicense to the shared license calls.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ILicenseServiceHost : ILicenseServiceBase
    {
		DefaultResponse Init();

		DefaultResponse UpdateAmeStatus();
		
		DefaultResponse ValidateLicense(ValidateLicenseArgs args);
	}
}
