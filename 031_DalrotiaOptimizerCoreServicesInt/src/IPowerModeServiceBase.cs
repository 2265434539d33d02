/*
 * Querying schemes, reading the current mode and switching each return only a DefaultResponse. The
 * typed results come from the matching Get calls, and switching progress comes from
 * GetSwitchingProgress.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IPowerModeServiceBase
	{
        DefaultResponse QuerySchemes();

		DefaultResponse QueryCurrentMode();

		DefaultResponse SwitchCurrentMode(SwitchModeRequest request);

        SwitchServicesProgress GetSwitchingProgress();

        PowerSchemesListResponse GetQuerySchemesStatus();

        CurrentModeResponse GetQueryCurrentModeStatus();
	}
}
