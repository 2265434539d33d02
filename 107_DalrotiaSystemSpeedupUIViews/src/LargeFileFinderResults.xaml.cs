/*
 * Backs a results view whose data context must be a LargeFileFinderResultsViewModel once Unity
 * injects a container. The view copies that model's ColumnCollection into the gridView columns
 * whenever the collection changes. It scrolls LargeFileItems back to the top when the filter
 * selection changes. During header drags it keeps columns above a minimum width. The ScrollViewer
 * found inside LargeFileItems is stored in a field and reused by later scroll resets.
 */
namespace Dalrotia.SystemSpeedup.UI.Views
{
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    using Dalrotia.SystemSpeedup.UI.Common;
    using Dalrotia.SystemSpeedup.UI.ViewModels;

    using Microsoft.Practices.Unity;

    /// <summary>
    /// Interaction logic for LargeFileFinderResults.xaml
    /// </summary>
    public partial class LargeFileFinderResults : UserControl, IHasDataContext
    {
        /// <summary>
        /// Filled by GetScrollViewer the first time a ScrollViewer is found at the expected depth,
        /// and never cleared after that.
        /// </summary>
        private ScrollViewer _scrollViewer;

        /// <summary>
        /// Initializes a new instance of the <see cref="LargeFileFinderResults" /> class.
        /// </summary>
        public LargeFileFinderResults()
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
                // The cast below needs SetDataContext to have left a
                // LargeFileFinderResultsViewModel in DataContext; another type throws
                // InvalidCastException, and null throws NullReferenceException on the next line.
                this.SetDataContext(value);
                var model = (LargeFileFinderResultsViewModel)DataContext;
                // Only changes made after this subscription rebuild the grid; columns already in
                // the collection at this point are not copied by it.
                model.ColumnCollection.CollectionChanged += ColumnCollection_CollectionChanged;
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the FilterItems control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void FilterItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null-conditional call does nothing when no ScrollViewer can be found yet, for
            // example before the template has been applied.
            GetScrollViewer()?.ScrollToTop();
        }

        /// <summary>
        /// Gets the scroll viewer.
        /// </summary>
        /// <returns></returns>
        private ScrollViewer GetScrollViewer()
        {
            if (_scrollViewer != null)
            {
                return _scrollViewer;
            }

            // Goes exactly two levels down, taking the first child each time; both counts are
            // checked because GetChild throws for an index out of range.
            if (VisualTreeHelper.GetChildrenCount(LargeFileItems) > 0
                && VisualTreeHelper.GetChildrenCount(VisualTreeHelper.GetChild(LargeFileItems, 0)) > 0)
            {
                var obj = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(LargeFileItems, 0), 0);
                if (obj is ScrollViewer viewer)
                {
                    _scrollViewer = viewer;
                    return _scrollViewer;
                }
            }

            // Null is not cached, so a later call tries the lookup again once the visual tree
            // exists.
            return null;
        }

        /// <summary>
        /// Called when [drag delta].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> instance containing the event data.</param>
        private void DetailedResultsList_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Climbs from the dragged element to its parent, then to the templated
            // GridViewColumnHeader and its row presenter; if any step has an unexpected type, the
            // drag is left alone.
            var track = sender as FrameworkElement;
            if (track == null)
            {
                return;
            }

            var parent = track.Parent as FrameworkElement;
            if (parent == null)
            {
                return;
            }

            var columnHeader = parent.TemplatedParent as GridViewColumnHeader;
            if (columnHeader == null)
            {
                return;
            }

            var columnPresenter = columnHeader.Parent as GridViewHeaderRowPresenter;
            if (columnPresenter == null)
            {
                return;
            }

            // The column position comes from reference equality between each column's Header and
            // the header's Content; if nothing matches, index ends at the column count and the 100
            // minimum applies.
            int index = 0;
            foreach (GridViewColumn column in columnPresenter.Columns)
            {
                if (column.Header == columnHeader.Content)
                {
                    break;
                }

                index++;
            }

            // Example: a first-column parent 320 wide dragged by -30 would become 290, which is
            // under 300, so the event is marked handled.
            int minimumWidth = index == 0 ? 300 : 100;
            if (parent.ActualWidth + e.HorizontalChange < minimumWidth)
            {
                // Only marks the event handled and leaves the width unchanged; handlers later on
                // the route that skip handled events do not see it.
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
            // Rebuilds every column on each change, whatever the action in e, so the grid follows
            // the model collection's current order.
            gridView.Columns.Clear();
            foreach (GridViewColumn column in ((LargeFileFinderResultsViewModel)DataContext).ColumnCollection)
            {
                // Adds copies instead of the model's own columns because a GridViewColumn can
                // belong to only one column collection; only the listed properties carry over.
                gridView.Columns.Add(new GridViewColumn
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
