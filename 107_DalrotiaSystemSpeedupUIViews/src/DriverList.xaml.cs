/*
 * Hosts the driver list and receives its view model through Unity property injection. It keeps the
 * grid's columns in step with the view model's ColumnCollection by rebuilding them on every change
 * of that collection. It also refuses header drags that would shrink a column below a minimum
 * width.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;

using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for DriverList.xaml
    /// </summary>
    public partial class DriverList : UserControl, IHasDataContext
    {
        /// <summary>
        /// Unity sets this after the constructor has run, so the DataContext and the column
        /// subscription exist only from then on.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                // SetDataContext must leave a DriverListViewModel in DataContext, or the cast
                // below throws. Columns already in the collection reach the grid only when the
                // collection first changes.
                this.SetDataContext(value);
                ((DriverListViewModel) DataContext).ColumnCollection.CollectionChanged += ColumnCollection_CollectionChanged;
            }
        }

        public DriverList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rejects a column-resize drag step that would make the column narrower than its minimum:
        /// 300 for the first column, 100 for the others. The header is found by walking up from the
        /// dragged element, through its parent and templated parent, to the header row presenter.
        /// </summary>
        private void DetailedResultsList_DragDelta(object sender, DragDeltaEventArgs e)
        {
            FrameworkElement senderElement = sender as FrameworkElement;
            if (senderElement == null) return;
            FrameworkElement gridViewColumnHeader = senderElement.Parent as FrameworkElement;
            if (gridViewColumnHeader == null) return;
            GridViewColumnHeader columnHeader = gridViewColumnHeader.TemplatedParent as GridViewColumnHeader;
            if (columnHeader == null) return;
            GridViewHeaderRowPresenter headerRowPresenter = columnHeader.Parent as GridViewHeaderRowPresenter;
            if (headerRowPresenter == null) return;
            // Columns are matched by reference between each column's header and this header's
            // content. With no match the index ends at the column count, which gives the 100
            // minimum unless there are no columns.
            int index = 0;
            foreach (GridViewColumn column in headerRowPresenter.Columns)
            {
                if (column.Header == columnHeader.Content)
                {
                    break;
                }

                ++index;
            }
            int minimumWidth = index == 0 ? 300 : 100;
            // Example: a first column 320 wide dragged by -30 would become 290, below 300, so the
            // step is marked handled.
            if (gridViewColumnHeader.ActualWidth + e.HorizontalChange < minimumWidth)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rebuilds every column from scratch on any kind of change, copying each view model
        /// column's settings into a new GridViewColumn, so widths go back to the view model's Width
        /// values.
        /// </summary>
        void ColumnCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            gridView.Columns.Clear();
            foreach (var col in ((DriverListViewModel)DataContext).ColumnCollection)
            {
                gridView.Columns.Add(new System.Windows.Controls.GridViewColumn
                {
                    HeaderTemplate = col.HeaderTemplate,
                    HeaderTemplateSelector = col.HeaderTemplateSelector,
                    Width = col.Width,
                    CellTemplate = col.CellTemplate,
                    CellTemplateSelector = col.CellTemplateSelector,
                    DisplayMemberBinding = col.DisplayMemberBinding,
                    Header = col.Header,
                    HeaderStringFormat = col.HeaderStringFormat
                });
            }
        }
    }

}
