using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments containing informations about category and subcategory
    /// </summary>
    [Serializable]
    public class CategoryArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        public string Category;

        /// <summary>
        /// Gets or sets the subcategory.
        /// </summary>
        /// <value>
        /// The subcategory.
        /// </value>
        public string Subcategory;
    }

    /// <summary>
    /// Arguments for exporting the items of a category
    /// </summary>
    [Serializable]
    public class ExportCategoryItemsArgs : CategoryArgs
    {
        /// <summary>
        /// Gets or sets the name of the export file.
        /// </summary>
        /// <value>
        /// The name of the export file.
        /// </value>
        public string ExportFileName = "";
    }

    /// <summary>
    /// Arguments for setting the checked state of a category
    /// </summary>
    [Serializable]
    public class SetCategoryCheckedArgs : CategoryArgs
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public bool Value;
    }

    /// <summary>
    /// Arguments for setting the checked state of the items of a category
    /// </summary>
    [Serializable]
    public class SetCategoryItemsCheckedArgs : SetCategoryCheckedArgs
    {
        /// <summary>
        /// Gets or sets the filter text.
        /// </summary>
        /// <value>
        /// The filter text.
        /// </value>
        public string Contains = "";
    }

    /// <summary>
    /// Arguments for setting the checked state of an item
    /// </summary>
    [Serializable]
    public class SetItemCheckedArgs : CategoryArgs
    {
        /// <summary>
        /// Gets or sets the content of the item.
        /// </summary>
        /// <value>
        /// The content of the item.
        /// </value>
        public int ItemContent;

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public long Id;

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public bool Value;
    }


    /// <summary>
    /// Arguments for setting the checked state of an item
    /// </summary>
    [Serializable]
    public class SetItemsCheckedArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the content of the items.
        /// </summary>
        /// <value>
        /// The content of the items.
        /// </value>
        public int ItemContent;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is checked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsChecked;

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        /// <value>
        /// The name of the property.
        /// </value>
        public string PropertyName;

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        /// <value>
        /// The value of the property.
        /// </value>
        public string PropertyValue;
    }

    /// <summary>
    /// Excludes items, grouped by exclusion type into lists of ids.
    /// </summary>
    [Serializable]
    public class ExcludeArgs : DefaultArgs
    {
        /// <summary>
        /// A null or empty dictionary names no items to exclude.
        /// </summary>
        public System.Collections.Generic.Dictionary<ExclusionType, List<long>> ItemsToExclude;
    }

    /// <summary>
    /// Asks for the summary, with one category as extra summary.
    /// </summary>
    [Serializable]
    public class BackendSummaryArgs : DefaultArgs
    {
        /// <summary>
        /// Category name reported as extra summary.
        /// </summary>
        public string CategoryAsExtraSummary { get; set; }
    }

    /// <summary>
    /// Updates the status; Wait chooses whether the call waits.
    /// </summary>
    [Serializable]
    public class UpdateAmeStatusArgs : DefaultArgs
    {
        /// <summary>
        /// True waits for the update to complete.
        /// </summary>
        public bool Wait { get; set; }
    }

    /// <summary>
    /// Names the license feature asked about.
    /// </summary>
    [Serializable]
    public class LicenseFeatureArgs : DefaultArgs
    {
        /// <summary>
        /// Feature being checked.
        /// </summary>
        public LicenseFeature Feature { get; set; }
    }

    /// <summary>
    /// Names the section to connect.
    /// </summary>
    [Serializable]
    public class ConnectSectionArgs: DefaultArgs
    {
        /// <summary>
        /// Section being asked for.
        /// </summary>
        public ConnectSection Section { get; set; }
    }

    /// <summary>
    /// Validates the license, optionally checking user data only.
    /// </summary>
    [Serializable]
    public class ValidateLicenseArgs: DefaultArgs
    {
        /// <summary>
        /// True limits validation to user data.
        /// </summary>
        public bool OnlyUserData { get; set; }
    }

    /// <summary>
    /// Activates the license after a delay.
    /// </summary>
    [Serializable]
    public class LicenseActivateArgs: DefaultArgs
    {
        /// <summary>
        /// Delay before activation; zero means none.
        /// </summary>
        public int Delay { get; set; }

        // the e-mail and code the activation window (140) sends
        public string Email { get; set; }
        public string Code { get; set; }
    }
}
