/*
 * Base for pages where the user picks which file types to scan. The constructor fills Items
 * through the virtual InitItems and then syncs the select-all flag. AllItemsChecked pushes its
 * value to every item, while CheckItemCommand works the other way and recomputes the flag from the
 * items. Both paths refresh NextCommand so derived pages can tie its can-run check to the checked
 * items.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using System.Linq;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels
{
    public abstract class FileTypeSelectionViewModel : ViewModel2
    {
        private bool _allItemsChecked = false;

        private bool _optionsPopupIsOpen;

        public abstract ICommand BackCommand { get; }

        public abstract ICommand NextCommand { get; }

        public List<FileType> Items { get; } = new List<FileType>();

        public abstract string Title { get; set; }

        public abstract string SubTitle { get; set; }

        public object Texts => this.Container.Resolve<Localization>();

        public bool AllItemsChecked
        {
            get => _allItemsChecked;
            set
            {
                this._allItemsChecked = value;
                // Each item raises its own IsChecked notice, so every bound checkbox follows the
                // select-all value.
                this.Items.ForEach(i => i.IsChecked = value);
                Update(nameof(AllItemsChecked));
                // Asks NextCommand to check again whether it can run, since the checked set has
                // just changed.
                NextCommand.UpdateCommand();
            }
        }

        public virtual string NextButtonText { get; set; } = Localization.Scan;

        public virtual string NextButtonOptionTitle { get; set; } = Localization.ScanSettings;

        public virtual string NextButtonOptionText { get; set; } = string.Empty;

        public virtual bool NextButtonOptionValue { get; set; } = true;

        public bool OptionsPopupIsOpen
        {
            get => _optionsPopupIsOpen; set
            {
                _optionsPopupIsOpen = value;
                Update(nameof(OptionsPopupIsOpen));
            }
        }
        
        /// <summary>
        /// The option area below the Next button shows only when a derived page sets a non-empty
        /// option text; the base default is empty.
        /// </summary>
        public bool HasNextButtonOptions => !string.IsNullOrEmpty(NextButtonOptionText);

        public ICommand CheckItemCommand => GetCommand("CheckItemCommand", UpdateAllItemsChecked);

        protected void UpdateAllItemsChecked()
        {
            // All on an empty list returns true, so with no items the select-all flag reads
            // checked. The field is written directly so the setter does not push the value back to
            // the items.
            this._allItemsChecked = this.Items.All(i => i.IsChecked);
            Update(nameof(AllItemsChecked));
            NextCommand.UpdateCommand();
        }

        public FileTypeSelectionViewModel()
        {
            // InitItems is virtual and runs inside the base constructor, so an override runs
            // before the derived constructor body and must not rely on state that body sets.
            InitItems();

            UpdateAllItemsChecked();
        }

        protected virtual void InitItems()
        {
            Items.AddRange(FileType.GetTypesList());
        }
    }
}
