/*
 * Lists disk optimizer profiles, sets and reads the active one, and reports system state.
 * GetActivationStatus returns only a DefaultResponse.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IDiskOptimizerServiceBase
	{
		DiskOptimizerGetProfilesResponse GetProfiles();

		DefaultResponse SetActiveProfile(DiskOptimizerSetProfileArgs args);

		DiskOptimizerGetActiveProfileResponse GetActiveProfile();

		DefaultResponse GetActivationStatus();

		DiskOptimizerGetProfileStateResponse GetSystemState();
	}
}
