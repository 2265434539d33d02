/*
 * Copies the view model's checked folders into the ListItems selection when the list loads, and
 * asks the view model to refresh NextCommand whenever the selection changes. The _listLoaded flag
 * keeps that handler quiet while the first selection is built, then one explicit call refreshes
 * the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools.Feature_Views
{
    /// <summary>
    /// Interaction logic for FolderSelection.xaml
    /// </summary>
    public partial class FolderSelection : UserControl, IHasDataContext
    {
        /// <summary>
        /// False until OnLoaded finishes its sync and again after Unloaded, so a reloaded list
        /// resyncs without a command update per item.
        /// </summary>
        private bool _listLoaded;

        [Dependency]
        public IUnityContainer Container
        {
            set => UnityResolutionExtensions.SetDataContext(this, value);
        }

        public FolderSelection()
        {
            InitializeComponent();
        }

        private void ListItems_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_listLoaded)
            {
                ((IFolderSelectionViewModel) DataContext).UpdateCommand("NextCommand");
            }
        }

        private void ListItems_OnLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext must implement IFolderSelectionViewModel, or this cast throws.
            var vm = ((IFolderSelectionViewModel) DataContext);
            // In multi-select modes, each item's IsChecked sets its selected state; in Single mode
            // the first checked item is selected, or none if no item is checked.
            if (ListItems.SelectionMode != SelectionMode.Single)
            {
                ListItems.SelectedItems.Clear();
                foreach (var item in vm.Items)
                {
                    if (item.IsChecked)
                    {
                        ListItems.SelectedItems.Add(item);
                    }
                    else if (ListItems.SelectedItems.Contains(item))
                        ListItems.SelectedItems.Remove(item);
                }
            }
            else
                ListItems.SelectedItem = vm.Items.FirstOrDefault(i => i.IsChecked);

            _listLoaded = true;
            ListItems_OnSelectionChanged(this, null);
        }

        private void ListItems_Unloaded(object sender, RoutedEventArgs e)
        {
            _listLoaded = false;
        }

        object IHasDataContext.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }
    }
}
