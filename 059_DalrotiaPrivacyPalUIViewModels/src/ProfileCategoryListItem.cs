using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    /// <summary>
    /// A subcategory within a tab, holding its rules.
    /// </summary>
    public class ProfileCategoryListItem
    {
        /// <summary>
        ///internal name which is used for localization keys 
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Caption is the localized text for display, while Name stays the raw id used to match
        /// rules.
        /// </summary>
        public string Caption { get; set; }
        public List<ProfileFineTuningsItem> Items { get; set; }
    }
}
