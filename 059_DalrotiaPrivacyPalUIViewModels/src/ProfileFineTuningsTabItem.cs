/*
 * One fine-tuning tab: a profile category, its localized header and its subcategory lists of
 * rules.
 */
using System.Collections.Generic;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class ProfileFineTuningsTabItem
    {
        public PrivacyProfileCategory Category { get; set; }
        public string Header { get; set; }
        public List<ProfileCategoryListItem> Items { get; set; }
    }
}
