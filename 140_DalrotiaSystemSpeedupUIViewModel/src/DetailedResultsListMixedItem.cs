/*
 * Builds a display row from a result item. A MixedResultItem is unpacked field by field, and when
 * its name is empty a localized placeholder is shown instead, chosen by the copied original type.
 * File and registry types get placeholders; other types keep the name as given, even if empty. Any
 * other ResultItem gives only its caption and a not-available path.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using System;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class DetailedResultsListMixedItem : DetailedResultsListItem
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public bool IsPath { get; set; }

        /// <summary>
        /// Stays -1 when built from a plain ResultItem, since only the mixed branch sets it.
        /// </summary>
        public long Size { get; set; } = -1;

        public long ItemsCount { get; set; }

        public override string StringForFilter => Name + Path;

        public Type OriginalType { get; set; }

        public DetailedResultsListMixedItem(ResultItem item)
        {
            if (item is MixedResultItem)
            {
                var newItem = (MixedResultItem)item;
                var isNameNull = string.IsNullOrEmpty(newItem.Name);
                Id = newItem.Id;
                IsChecked = newItem.Checked;
                if (newItem.OriginalType == typeof(FileResultItem))
                {
                    if (isNameNull)
                    {
                        IsPath = true;
                        // An ItemsCount of 1 shows the empty-folder text; otherwise one less is
                        // formatted in, so 4 gives 3.
                        Name = newItem.ItemsCount == 1 ? Localization.CleanerEmptyFolder : string.Format(Localization.CleanerFolderWithItems, newItem.ItemsCount - 1);
                    }
                    else
                    {
                        Name = newItem.Name;
                    }
                }
                else if (newItem.OriginalType == typeof(RegistryResultItem))
                {
                    if (isNameNull)
                    {
                        // Registry results with no name are shown as a path under the
                        // empty-value-key text.
                        IsPath = true;
                        Name = Localization.CleanerEmptyValueKey;
                    }
                    else
                    {
                        Name = newItem.Name;
                    }
                }
                else
                {
                    Name = newItem.Name;
                }

                Path = newItem.Path;
                Size = newItem.Size;
                ItemsCount = newItem.ItemsCount;
                OriginalType = newItem.OriginalType;
            }
            else
            {
                Id = item.Id;
                IsChecked = item.Checked;
                // Caption falls back to the not-available text only when null; an empty caption is
                // kept.
                Name = (item.Caption) ?? Localization.ValueNotAvailable;
                Path = Localization.ValueNotAvailable;
            }
        }
    }
}
