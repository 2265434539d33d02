/*
 * Declares the power mode callbacks and the interface that raises them along with switch progress.
 * The callbacks carry a switch result, the scheme list, or the current mode together with its
 * scheme GUID as a string.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public delegate void OnSwitchCurrentModeHandler(NotificationResult result);

    public delegate void OnQueryPowerSchemesHandler(List<PowerScheme> result);

    public delegate void OnQueryCurrentModeHandler(PowerMode powerMode, string schemeGuid);

	public interface IPowerModeServiceEvents
	{
		event Action<SwitchServicesProgress> OnProgress;

        event OnSwitchCurrentModeHandler OnSwitchCurrentMode;

        event OnQueryPowerSchemesHandler OnQueryPowerSchemes;

        event OnQueryCurrentModeHandler OnQueryCurrentMode;
	}
}
