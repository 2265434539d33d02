/*
 * Lets the user build a list of paths to shred by dragging files onto a list. The view model is
 * resolved by name from the injected Unity container. A ShowAccept binding toggles the accept
 * panel. Small handlers place the deletion-methods popup and the pro badge.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public partial class FileShredderChoose : UserControl, IHasDataContext
    {
        [Dependency]
        // ReSharper disable once UnusedMember.Global
        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public IUnityContainer Container 
        {
            set
            {
                // The view model is fetched only when registered under this name; otherwise
                // DataContext stays as it was.
                var viewModelName = "FileShredderChooseViewModel";
                if (value.IsRegistered<object>(viewModelName))
                    DataContext = value.Resolve<object>(viewModelName);
            }
        }

        object IHasDataContext.DataContext { get { return DataContext; } set { DataContext = value; } }

        public FileShredderChoose()
        {
            InitializeComponent();

            // Bound in code against the inherited DataContext, so it follows the view model once
            // injection sets it. The converter collapses the panel when ShowAccept is false.
            AcceptGrid.SetBinding(VisibilityProperty, new Binding("ShowAccept") { Converter = new BooleanToVisibilityConverter() });
        }

        private void DeletionMethodsPopup_OnOpened(object sender, EventArgs e)
        {
            var p = sender as Popup;
            if (p != null)
                p.VerticalOffset = PopupContent.ActualHeight/2 + 15;
        }

        private void OnDeletionPathsDrop(object sender, DragEventArgs e)
        {
            // Drops that carry no files are ignored.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            try
            {
                // Any failure here is caught below and logged, including an ItemsSource that is
                // not a writable IList<InputItem>.
                var collection = (IList<InputItem>)DeletionPathsList.ItemsSource;
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);

                foreach (var file in files)
                {
                    // Paths are compared case-insensitively, so C:\A.txt and c:\a.txt count as
                    // one. Each added item is also checked, so repeats within a single drop are
                    // skipped.
                    var exists = collection.Any(item => string.Equals(item.Path, file, StringComparison.OrdinalIgnoreCase));
                    if (exists == false)
                    {
                        var itm = new InputItem(file, null, null);
                        collection.Add(itm);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and items added before the failure stay in the list.
                Log.Error(LogModule.Tools, "Drop files error: " + ex.Message);
            }
        }

        private void OnDeletionPathsListDragOver(object sender, DragEventArgs e)
        {
            // Setting Copy lets the cursor show that a file drop is accepted.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
        }

        private void OnBtnShredSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The badge's left margin follows the button's current width, recomputed on every
            // resize, with a fixed 40 px bottom margin.
            ProBadge.Margin = new Thickness(
                this.btnShred.ActualWidth, 
                0.0, 0.0, 40.0);
        }
    }
}
