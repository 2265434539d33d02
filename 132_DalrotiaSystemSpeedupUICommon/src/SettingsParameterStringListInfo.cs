/*
 * Editable list row whose storage is left to event handlers: SaveSetting raises ListSaveEvent and
 * ReadSetting raises ListReadEvent, passing the row so handlers can use GetItems and SetItems.
 * AddCommand asks ListAddEvent for new text. Both commands respect the pro badge lock and save
 * after each change.
 */
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class SettingsParameterStringListInfo : SettingsParameterInfo
    {
        public ObservableCollection<string> Items { get; set; }

        public int SelectedIndex { get; set; }

        public SettingsParameterStringListInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.StringList;
            Items = new ObservableCollection<string>();
        }

        protected override void SaveSetting()
        {
            if (ListSaveEvent != null)
            {
                ListSaveEvent.Invoke(this);
            }
        }

        protected override void ReadSetting()
        {
            if (ListReadEvent != null)
            {
                ListReadEvent.Invoke(this);
            }
        }

        public void SetItems(List<string> items)
        {
            Items.Clear();
            Items.AddRange(items);
            // Selects the first item, or -1 when the list is empty; SelectedIndex is not announced
            // here.
            SelectedIndex = Items.Any() ? 0 : -1;
        }

        public List<string> GetItems()
        {
            return Items.ToList();
        }

        public event SettingsParameterStringListAddEvent ListAddEvent;
        public event SettingsParameterStringListNotifyEvent ListSaveEvent;
        public event SettingsParameterStringListNotifyEvent ListReadEvent;

        public ICommand AddCommand => new DelegateCommand(() =>
        {
            if (!ValueChangedAllowed())
            {
                return;
            }

            if (ListAddEvent != null)
            {
                var input = ListAddEvent(this);
                // Blank input and case-insensitive duplicates are dropped; adding "Temp" when
                // "temp" is already listed changes nothing.
                if (!string.IsNullOrWhiteSpace(input) && !Items.Contains(input, System.StringComparer.OrdinalIgnoreCase))
                {
                    Items.Add(input);
                    // The new last item becomes selected and is announced so that bindings follow
                    // it.
                    SelectedIndex = Items.Count - 1;
                    Update("SelectedIndex");
                    SaveSetting();
                }
            }
        });

        public ICommand DeleteCommand => new DelegateCommand(() =>
        {
            if (!ValueChangedAllowed())
            {
                return;
            }

            // Removes an item only when the selection is in range; SelectedIndex keeps its old
            // number after the removal.
            if (Items.Any() && SelectedIndex >= 0 && SelectedIndex < Items.Count)
            {
                Items.RemoveAt(SelectedIndex);
                SaveSetting();
            }
        });
    }
}
