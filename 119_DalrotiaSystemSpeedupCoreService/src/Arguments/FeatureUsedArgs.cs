/*
 * Serializable request argument that extends DefaultArgs with the name of a used feature.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface.Arguments
{
    [Serializable]
    public class FeatureUsedArgs : DefaultArgs
    {
        public string FeatureName { get; set; }
    }
}
