using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism;

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>
    /// Represents a settings parameter of StringList style.
    /// </summary>
    public class SettingsParameterStringListInfo : SettingsParameterInfo
    {
        /// <summary>
        /// Append event handler definition.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        public delegate string SettingsParameterStringListAddEvent(SettingsParameterStringListInfo sender);

        /// <summary>
        /// Save/Read event handler definition.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        public delegate void SettingsParameterStringListNotifyEvent(SettingsParameterStringListInfo sender);

        /// <summary>
        /// Subscribe to append requests to containing popups.
        /// </summary>
        public event SettingsParameterStringListAddEvent ListAddEvent;

        /// <summary>
        /// Subscribe to save requests from containing popups.
        /// </summary>
        public event SettingsParameterStringListNotifyEvent ListSaveEvent;

        /// <summary>
        /// Subscribe to read requests from containing popups.
        /// </summary>
        public event SettingsParameterStringListNotifyEvent ListReadEvent;

        /// <summary>
        /// GUI update friendly property.
        /// </summary>
        public ObservableCollection<string> Items { get; set; }

        /// <summary>
        /// GUI update friendly property.
        /// </summary>
        public int SelectedIndex { get; set; }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public SettingsParameterStringListInfo(Microsoft.Practices.Unity.IUnityContainer container)
            : base(container)
        {
            Style = SettingsParameterStyle.StringList;
            Items = new ObservableCollection<string>();
        }

        /// <summary>
        /// Saves the setting value.
        /// </summary>
        protected override void SaveSetting()
        {
            if (ListSaveEvent != null)
            {
                ListSaveEvent(this);
            }
        }

        /// <summary>
        /// Reads the serring value.
        /// </summary>
        protected override void ReadSetting()
        {
            if (ListReadEvent != null)
            {
                ListReadEvent(this);
            }
        }

        /// <summary>
        /// Fills out the Item collection.
        /// </summary>
        /// <param name="items">The list of items to use.</param>
        public void SetItems(List<string> items)
        {
            // This replaces the contents and selects the first item, or -1 when the list is empty.
            Items.Clear();
            Items.AddRange(items);

            SelectedIndex = Items.Any() ? 0 : -1;
        }

        /// <summary>
        /// Returns a copy of the Item collection.
        /// </summary>
        public List<string> GetItems()
        {
            return Items.ToList();
        }

        #region Commands

        /// <summary>
        /// Requests a new item and appends it to the Item collection.
        /// </summary>
        public ICommand AddCommand 
        { 
            get 
            {
                // A new command is created on every get.
                return new DelegateCommand(() =>
                {
                    if (!ValueChangedAllowed()) return;

                    if (ListAddEvent != null)
                    {
                        string newItem = ListAddEvent(this);
                        // Blank results and case-insensitive duplicates are dropped. For example
                        // "Temp" is rejected when "temp" already exists, and nothing is saved.
                        if (!string.IsNullOrWhiteSpace(newItem) && !Items.Contains(newItem, StringComparer.OrdinalIgnoreCase))
                        {
                            Items.Add(newItem);

                            // The selection moves to the appended item before saving.
                            SelectedIndex = Items.Count - 1;
                            Update("SelectedIndex");

                            SaveSetting();
                        }
                    }
                });
            } 
        }

        /// <summary>
        /// Removes the selected item from the Item collection.
        /// </summary>
        public ICommand DeleteCommand 
        { 
            get 
            {
                return new DelegateCommand(() =>
                {
                    if (!ValueChangedAllowed()) return;

                    // Bounds are checked so an index of -1 or a stale index removes nothing.
                    // SelectedIndex is not adjusted after the removal.
                    if (Items.Any() && SelectedIndex >= 0 && SelectedIndex < Items.Count)
                    {
                        Items.RemoveAt(SelectedIndex);

                        SaveSetting();
                    }
                });
            }
        }

        #endregion
    }
}
