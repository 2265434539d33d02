/*
 * Draws the column headers for CategoriesGridView in a separate grid, TableHeadersGrid, and keeps
 * them aligned with the columns by hand. When Unity injects the container, the data context is
 * set, the view model's ColumnsChanged event is subscribed and the headers are built. Each
 * ColumnsChanged shows or hides the size column by setting its width to 120 or 0, moves that width
 * to or from the first column, and rebuilds the headers. OnSizeChanged gives the first column
 * whatever width the other columns leave.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Dalrotia.PrivacyPal.UI.Common;
using Microsoft.Practices.Prism.PubSubEvents;
using Microsoft.Practices.Unity;
using Dalrotia.PrivacyPal.UI.ViewModels;
using System;
using System.Windows.Shapes;

namespace Dalrotia.PrivacyPal.UI.Views.Pages
{
    /// <summary>
    /// Interaction logic for DigitalTracesCategories.xaml
    /// </summary>
    public partial class DigitalTracesCategories : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                // The as-cast is dereferenced directly, so a data context of any other type throws
                // here.
                this.SetDataContext(value);
                (this.DataContext as DigitalTracesCategoriesViewModel).ColumnsChanged += DigitalTracesCategories_ColumnsChanged;
                CreateTableHeaders();
            }
        }

        public DigitalTracesCategories()
        {
            InitializeComponent();
        }

        private void CreateTableHeaders()
        {
            // Header widths are copied from ActualWidth at build time; OnSizeChanged updates them
            // afterwards.
            for (int i = 0; i < CategoriesGridView.Columns.Count; i++)
            {
                TableHeadersGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(CategoriesGridView.Columns[i].ActualWidth) });
                
                var tbHeader = new TextBlock()
                {
                    Margin = new Thickness(i != 0 ? 5 : 10, 0, 0, 0),
                    FontFamily = new FontFamily(new Uri("pack://application:,,,/Dalrotia.PrivacyPal.UI.Styles;component/Fonts/#Kievit Offc Pro"), "Kievit Offc Pro"),
                    FontSize = 18,
                    Foreground = Brushes.White
                };
                // Binds by element name to Column0, Column1 and so on, so the header text shows
                // only if columns with those names exist.
                tbHeader.SetBinding(TextBlock.TextProperty, new Binding { ElementName = "Column" + i, Path = new PropertyPath("Header") });

                // The first header gets a 10 margin and a select-all checkbox docked to its left.
                if (i != 0)
                {
                    TableHeadersGrid.Children.Add(tbHeader);
                    Grid.SetColumn(tbHeader, i);
                }
                else
                {
                    DockPanel dp = new DockPanel();

                    CheckBox allCheckbox = new CheckBox();
                    allCheckbox.IsThreeState = true;
                    allCheckbox.VerticalAlignment = VerticalAlignment.Top;
                    allCheckbox.Margin = new Thickness(25, -2, 0, 0);
                    // This is a two-way binding to AllChecked on the enclosing UserControl's data
                    // context. Three states let the box show a mixed, null value.
                    Binding binding = new Binding { Path = new PropertyPath("DataContext.AllChecked"), RelativeSource = new RelativeSource { AncestorType = typeof(UserControl) }, Mode = BindingMode.TwoWay };
                    allCheckbox.SetBinding(ToggleButton.IsCheckedProperty, binding);
                    DockPanel.SetDock(allCheckbox, Dock.Left);
                    dp.Children.Add(allCheckbox);

                    DockPanel.SetDock(tbHeader, Dock.Left);
                    dp.Children.Add(tbHeader);

                    TableHeadersGrid.Children.Add(dp);
                    Grid.SetColumn(dp, i);
                }
            }
        }

        void DigitalTracesCategories_ColumnsChanged(object sender, EventArgs e)
        {
            var hasSizeColumn = (this.DataContext as DigitalTracesCategoriesViewModel).HasSizeColumn;

            if (hasSizeColumn)
            {
                // A width of 0 marks the column as hidden, so the first column gives up 120 only
                // on a hidden-to-shown change; a repeated event with the same state leaves it
                // alone.
                if (CategoriesGridView.Columns[1].Width == 0)
                    CategoriesGridView.Columns[0].Width -= 120;

                CategoriesGridView.Columns[1].Width = 120;
            }
            else
            {
                if (CategoriesGridView.Columns[1].Width != 0)
                    CategoriesGridView.Columns[0].Width += 120;

                CategoriesGridView.Columns[1].Width = 0;
            }

            // The header column definitions hold widths fixed at build time, so they are cleared
            // and rebuilt.
            TableHeadersGrid.Children.Clear();
            TableHeadersGrid.ColumnDefinitions.Clear();
            CreateTableHeaders();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Nothing to align until the headers have been built once.
            if (TableHeadersGrid.ColumnDefinitions.Count == 0)
                return;

            double totalWidth = 0;

            // align the headers with the columns
            for (int i = 1; i < CategoriesGridView.Columns.Count; i++)
            {
                // For example, an 900-wide control with columns of 120 and 200 after the first
                // leaves 580 for column 0.
                totalWidth += CategoriesGridView.Columns[i].ActualWidth;
                TableHeadersGrid.ColumnDefinitions[i].Width = new GridLength(CategoriesGridView.Columns[i].ActualWidth);
            }

            CategoriesGridView.Columns[0].Width = ActualWidth - totalWidth;
            // GridLength rejects negative values, so the header is clamped at 0, while the
            // GridView column gets the raw difference.
            TableHeadersGrid.ColumnDefinitions[0].Width = new GridLength(Math.Max(0, ActualWidth - totalWidth));
        }

        // scroll to the first item when the list is loaded
        private void CategoriesListView_Loaded(object sender, RoutedEventArgs e)
        {
            // HasItems guards the Items[0] access on an empty list.
            if (sender is ListView && (sender as ListView).HasItems)
            {
                (sender as ListView).ScrollIntoView((sender as ListView).Items[0]);
            }
        }
    }
}
