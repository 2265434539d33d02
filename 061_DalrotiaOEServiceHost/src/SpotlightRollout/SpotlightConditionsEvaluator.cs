/*
 * Decides whether Spotlight should be installed from an evaluation snapshot. Only desktop systems
 * at version 6.1.7601 or later that also report SHA-2 support pass.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.SpotlightRollout
{
    [Export(typeof(ISpotlightConditionsEvaluator))]
    public class SpotlightConditionsEvaluator : ISpotlightConditionsEvaluator
    {
        public bool ShouldInstallSpotlight(SpotlightEvaluationData spotlightInstallConditions)
        {
            if (spotlightInstallConditions.OsType != OsType.Desktop)
            {
                return false;
            }

            // Versions compare component by component, so 6.1.7600 fails and 6.1.7601 or 6.2.0
            // pass.
            if (new Version(6, 1, 7601) > spotlightInstallConditions.OsVersion)
            {
                return false;
            }

            return spotlightInstallConditions.IsSha2Supported;
        }
    }
}
