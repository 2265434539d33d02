/*
 * Names the LicenseFeature being asked about.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class LicenseFeatureArgs : DefaultArgs
    {
        public LicenseFeature Feature { get; set; }
    }
}
