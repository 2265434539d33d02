/*
 * Sets a boolean value on all items, with a flag to also include expert categories.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CleanerItemsQuerySetValuesArgs : DefaultArgs
    {
        public bool Value;
        public bool IncludeExpertCategories;
    }
}
