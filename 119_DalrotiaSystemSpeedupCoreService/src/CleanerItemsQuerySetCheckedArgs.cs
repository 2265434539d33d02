using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments for setting the 'checked' state of one or more items
    /// </summary>
    [Serializable]
    public class CleanerItemsQuerySetCheckedArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is checked.
        /// </summary>
        public bool IsChecked;

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        public string PropertyName;

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public string PropertyValue;
    }
}
