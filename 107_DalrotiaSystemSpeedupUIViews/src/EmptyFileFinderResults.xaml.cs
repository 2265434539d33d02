/*
 * Backs the empty-file results list: when a container is injected, the data context is set from it
 * and the control starts listening to the view model's ColumnCollection. Every change to that
 * collection rebuilds the GridView's columns. Changing the filter selection scrolls the list back
 * to the top through a ScrollViewer that is found once in the list's visual tree and then cached.
 * Column resizing is limited during drag so that the first column stays at least 300 wide and the
 * others at least 100.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.Views.User_Controls;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for EmptyFileFinderResults.xaml
    /// </summary>
    public partial class EmptyFileFinderResults : UserControl, IHasDataContext
    {
        #region Members

        /// <summary>
        /// Cached by GetScrollViewer once found; it stays null until the list's template has
        /// produced a ScrollViewer.
        /// </summary>
        private ScrollViewer _scrollViewer;

        #endregion

        /// <summary>
        /// The subscription reads DataContext right after SetDataContext, so it needs that call to
        /// have assigned an EmptyFileFinderResultsViewModel; otherwise the cast gives null and the
        /// event access throws.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                this.SetDataContext(value);
                (this.DataContext as EmptyFileFinderResultsViewModel).ColumnCollection.CollectionChanged +=
                    ColumnCollection_CollectionChanged;
            }
        }

        public EmptyFileFinderResults()
        {
            InitializeComponent();
        }

        #region Private methods

        private void FilterItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null-conditional call skips scrolling when no ScrollViewer can be found yet, for
            // example before the template is applied.
            GetScrollViewer()?.ScrollToTop();
        }

        private ScrollViewer GetScrollViewer()
        {
            if (_scrollViewer != null)
            {
                return _scrollViewer;
            }

            // Expects the ScrollViewer to be the first child of the first child of EmptyFileItems.
            // A miss returns null without caching, so later calls look again.
            if (VisualTreeHelper.GetChildrenCount(EmptyFileItems) > 0 &&
                VisualTreeHelper.GetChildrenCount(VisualTreeHelper.GetChild(EmptyFileItems, 0)) > 0)
            {
                var border = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(EmptyFileItems, 0), 0);
                if (border is ScrollViewer)
                {
                    _scrollViewer = (ScrollViewer) border;
                    return _scrollViewer;
                }
            }

            return null;
        }


        /// <summary>
        /// Cancels a column-resize drag step by marking it handled when it would shrink the column
        /// below its minimum. The sender must sit inside the template of a GridViewColumnHeader
        /// whose parent is the header row presenter, or nothing happens.
        /// </summary>
        private void DetailedResultsList_DragDelta(object sender, DragDeltaEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            FrameworkElement resizeHeader = element.Parent as FrameworkElement;
            if (resizeHeader == null)
            {
                return;
            }

            GridViewColumnHeader colHeader = resizeHeader.TemplatedParent as GridViewColumnHeader;

            if (colHeader == null)
            {
                return;
            }

            GridViewHeaderRowPresenter headerRow = colHeader.Parent as GridViewHeaderRowPresenter;
            if (headerRow == null)
            {
                return;
            }

            int colIndex = 0;

            // Finds the column by reference equality between its Header and the dragged header's
            // Content. If nothing matches, colIndex ends equal to the column count, so the 100
            // minimum applies.
            foreach (var column in headerRow.Columns)
            {
                if (column.Header == colHeader.Content)
                {
                    break;
                }

                colIndex++;
            }

            var minimumWidth = colIndex == 0 ? 300 : 100;


            // With a width of 320 and a change of -30, the result is 290 < 300 on the first
            // column, so that step is blocked.
            if (resizeHeader.ActualWidth + e.HorizontalChange < minimumWidth)
            {
                e.Handled = true;
            }
        }

        private void ColumnCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clears and re-adds every column on any change, whatever the action, so the grid
            // always mirrors the collection's current order. New GridViewColumn objects are built
            // with copied settings instead of adding the view model's own instances.
            this.gridView.Columns.Clear();

            foreach (var column in (this.DataContext as EmptyFileFinderResultsViewModel).ColumnCollection)
            {
                this.gridView.Columns.Add(new GridViewColumn()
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

        #endregion

        #region IHasDataContext

        /// <summary>
        /// Explicit implementation that just forwards to the element's own DataContext.
        /// </summary>
        object IHasDataContext.DataContext
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        #endregion
    }
}
