/*
 * Sets the checked state on cleaner items whose named property matches the given value.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CleanerItemsQuerySetCheckedArgs : DefaultArgs
    {
        public bool IsChecked;

        public string PropertyName;

        public string PropertyValue;
    }
}
