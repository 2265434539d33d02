/*
 * Shows detail items in a GridView and keeps a separate header grid in step with its columns.
 * Injecting the container sets the data context. After that, the view model's ColumnsChanged event
 * is hooked and the header grid is built once. Showing or hiding the size column moves 140 pixels
 * between columns 1 and 2 and rebuilds the headers. Resizing the list splits the spare width
 * equally between the first two columns, and Ctrl+C copies the selected item's location.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Views
{
    public partial class DigitalTracesResultDetail : UserControl, IHasDataContext
    {
        private IUnityContainer _container;

        [Dependency]
        public IUnityContainer Container
        {
            set 
            {
                // The data context must be set before the cast on the next line, which expects a
                // DigitalTracesResultDetailViewModel.
                this.SetDataContext(value);
                (this.DataContext as DigitalTracesResultDetailViewModel).ColumnsChanged += DigitalTracesResultDetail_ColumnsChanged;
                _container = value;
                CreateTableHeaders();
            }
        }

        public DigitalTracesResultDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds one header column per GridView column, sized to that column's current ActualWidth.
        /// Each text block is bound to the Header of the element named Column plus the index. A
        /// second call without clearing would duplicate every header, so ColumnsChanged clears the
        /// grid first.
        /// </summary>
        private void CreateTableHeaders()
        {
            for (var i = 0; i < DetailsGridView.Columns.Count; i++)
            {
                TableHeadersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(DetailsGridView.Columns[i].ActualWidth) });
                TextBlock textBlock = new TextBlock { Margin = new Thickness(i == 0 ? 10 : 5, 0, 0, 0), FontFamily = new FontFamily(new Uri("pack://application:,,,/Dalrotia.PrivacyPal.UI.Styles;component/Fonts/#Kievit Offc Pro"), "Kievit Offc Pro"), FontSize = 18, Foreground = Brushes.White, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                Binding b = new Binding { ElementName = "Column" + i, Path = new System.Windows.PropertyPath("Header") };
                BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, b);

                // Column 0 also holds a three-state select-all check box bound two-way to
                // AllChecked. It also holds a search field that only writes FilterText back to the
                // view model.
                if (i != 0)
                {
                    TableHeadersGrid.Children.Add(textBlock);
                    Grid.SetColumn(textBlock, i);
                }
                else
                {
                    DockPanel dockPanel = new DockPanel();
                    CheckBox checkBox = new CheckBox { IsThreeState = true, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(25, 0, 0, 4) };
                    Binding b2 = new Binding { Path = new PropertyPath("DataContext.AllChecked"), RelativeSource = new RelativeSource { AncestorType = typeof(UserControl) }, Mode = BindingMode.TwoWay };
                    BindingOperations.SetBinding(checkBox, ToggleButton.IsCheckedProperty, b2);
                    DockPanel.SetDock(checkBox, Dock.Left);
                    dockPanel.Children.Add(checkBox);

                    DockPanel.SetDock(textBlock, Dock.Left);
                    dockPanel.Children.Add(textBlock);

                    SearchField searchField = new SearchField();
                    Binding b3 = new Binding { Path = new PropertyPath("DataContext.FilterText"), RelativeSource = new RelativeSource { AncestorType = typeof(UserControl) }, Mode = BindingMode.OneWayToSource };
                    BindingOperations.SetBinding(searchField, SearchField.SearchTextProperty, b3);
                    searchField.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    DockPanel.SetDock(searchField, Dock.Right);
                    dockPanel.Children.Add(searchField);

                    TableHeadersGrid.Children.Add(dockPanel);
                    Grid.SetColumn(dockPanel, i);
                }
            }
        }

        private void DigitalTracesResultDetail_ColumnsChanged(object sender, EventArgs e)
        {
            // Toggles column 2 between 140 and 0. Column 1 gives up or takes back the same 140
            // only when the state actually changes, so the total width stays constant. For
            // example, column 1 at 300 with the size column hidden becomes 160 and 140 when the
            // column appears.
            if ((this.DataContext as DigitalTracesResultDetailViewModel).HasSizeColumn)
            {
                if (DetailsGridView.Columns[2].Width == 0)
                    DetailsGridView.Columns[1].Width -= 140;
                DetailsGridView.Columns[2].Width = 140;
            }
            else
            {
                if (DetailsGridView.Columns[2].Width != 0)
                    DetailsGridView.Columns[1].Width += 140;
                DetailsGridView.Columns[2].Width = 0;
            }
            TableHeadersGrid.Children.Clear();
            TableHeadersGrid.ColumnDefinitions.Clear();
            CreateTableHeaders();
        }

        private void DetailsListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Fewer than two header columns means the headers are not built yet, and the indexing
            // below would fail.
            if (TableHeadersGrid.ColumnDefinitions.Count < 2)
                return;
            double usedWidth = 0;
            // Columns from index 2 on keep their width, and the rest of the control's width is
            // split between columns 0 and 1. With a width of 1000 and later columns of 140 and
            // 100, each half is 380. Header widths are clamped at zero because GridLength rejects
            // negative values.
            for (var i = 2; i < DetailsGridView.Columns.Count; i++)
            {
                usedWidth += DetailsGridView.Columns[i].ActualWidth;
                TableHeadersGrid.ColumnDefinitions[i].Width = new GridLength(DetailsGridView.Columns[i].ActualWidth);
            }
            double halfWidth = (this.ActualWidth - usedWidth) / 2;
            DetailsGridView.Columns[0].Width = halfWidth;
            TableHeadersGrid.ColumnDefinitions[0].Width = new GridLength(Math.Max(0, halfWidth));
            DetailsGridView.Columns[1].Width = halfWidth;
            TableHeadersGrid.ColumnDefinitions[1].Width = new GridLength(Math.Max(0, halfWidth));
        }

        private void DetailsListView_Loaded(object sender, RoutedEventArgs e)
        {
            // Scrolls the first item into view when the list loads with items.
            if (sender is ListView && (sender as ListView).HasItems)
                (sender as ListView).ScrollIntoView((sender as ListView).Items[0]);
        }

        private void OnListViewKeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl is checked when C is released, so it must still be held down at that moment.
            if (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (e.Key == Key.C)
                {
                    ItemInfo currentColumn = DetailsListView.SelectedItem as ItemInfo;
                    if (currentColumn != null)
                    {
                        Clipboard.SetText(currentColumn.Location);
                    }
                }
            }

        }
    }
}
