/*
 * Maps each exclusion type to the list of long item ids that are excluded under it.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class ExcludeArgs : DefaultArgs
    {
        public Dictionary<ExclusionType, List<long>> ItemsToExclude;
    }
}
