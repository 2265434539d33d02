using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Resets the checked state of all categories, optionally keeping what the user chose.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Arguments containing informations about category and subcategory
    /// </summary>
    public class CleanerItemsResetAllCategoryCheckedArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether [keep user choice].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [keep user choice]; otherwise, <c>false</c>.
        /// </value>
        public bool KeepUserChoice { get; set; }
    }
}
