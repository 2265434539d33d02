/*
 * Backs a folder results view whose data context must be a LargeFolderFinderResultsViewModel once
 * Unity injects a container. The model's ColumnCollection is copied into the LargeFolderTree
 * columns whenever it changes. A drag handler registered on LargeFolderTree keeps resized columns
 * at or above a minimum width.
 */
namespace Dalrotia.SystemSpeedup.UI.Views
{
    using System.Collections.Specialized;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using Dalrotia.SystemSpeedup.UI.Common;
    using Dalrotia.SystemSpeedup.UI.ViewModels;

    using Microsoft.Practices.Unity;

    /// <summary>
    /// Interaction logic for LargeFolderFinderResults.xaml
    /// </summary>
    public partial class LargeFolderFinderResults : UserControl, IHasDataContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LargeFolderFinderResults" /> class.
        /// </summary>
        public LargeFolderFinderResults()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                // The cast needs SetDataContext to leave a LargeFolderFinderResultsViewModel in
                // DataContext; only collection changes after this subscription rebuild the
                // columns.
                this.SetDataContext(value);
                var model = (LargeFolderFinderResultsViewModel)DataContext;
                model.ColumnCollection.CollectionChanged += ColumnCollection_CollectionChanged;

                // Event handler which applies the minimum width feature
                LargeFolderTree.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(DetailedResultsList_DragDelta), true);
            }
        }

        /// <summary>
        /// Called when [drag delta].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void DetailedResultsList_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Uses the original source because the handler is attached to LargeFolderTree with
            // handledEventsToo, so sender is the tree and not the dragged Thumb.
            var track = e.OriginalSource as Thumb;
            if (track == null)
            {
                return;
            }

            var columnHeader = track.TemplatedParent as GridViewColumnHeader;
            if (columnHeader == null)
            {
                return;
            }

            var columnPresenter = columnHeader.Parent as GridViewHeaderRowPresenter;
            if (columnPresenter == null)
            {
                return;
            }

            // The index comes from reference equality of each column's Header with the header's
            // Content; if nothing matches, index ends at the column count and gets the 100
            // minimum.
            int index = 0;
            foreach (GridViewColumn column in columnPresenter.Columns)
            {
                if (column.Header == columnHeader.Content)
                {
                    break;
                }
                index++;
            }

            // Example: a non-first column 150 wide dragged by -70 would reach 80, which is under
            // 100, so its width is pinned to 100 and the drag is marked handled; the first
            // column's floor is 300.
            int minimumWidth = index == 0 ? 300 : 100;
            if (columnHeader.ActualWidth + e.HorizontalChange < minimumWidth)
            {
                columnHeader.Column.Width = minimumWidth;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when [column collection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void ColumnCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clears the columns and re-adds copies on every change because a GridViewColumn can
            // belong to only one column collection; only the listed properties carry over.
            LargeFolderTree.Columns.Clear();
            foreach (GridViewColumn column in ((LargeFolderFinderResultsViewModel)DataContext).ColumnCollection)
            {
                LargeFolderTree.Columns.Add(new GridViewColumn
                {
                    HeaderTemplate = column.HeaderTemplate,
                    HeaderTemplateSelector = column.HeaderTemplateSelector,
                    Width = column.Width,
                    CellTemplate = column.CellTemplate,
                    CellTemplateSelector = column.CellTemplateSelector,
                    DisplayMemberBinding = column.DisplayMemberBinding,
                    Header = column.Header,
                    HeaderStringFormat = column.HeaderStringFormat
                });
            }
        }

        #region IHasDataContext

        object IHasDataContext.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        #endregion
    }
}
