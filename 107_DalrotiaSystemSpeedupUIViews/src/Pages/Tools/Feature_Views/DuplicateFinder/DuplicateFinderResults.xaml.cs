/*
 * Lets ListViews nested inside Items share mouse wheel scrolling with the outer ScrollViewer.
 * Hovering an inner ListView records its ScrollViewer. Each wheel event then moves that inner
 * viewer one line until it reaches its end, after which the outer viewer moves instead. The outer
 * viewer also sets the right padding of Items and is scrolled to the top when the filter selection
 * changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools.Feature_Views.DuplicateFinder
{
    /// <summary>
    /// Interaction logic for DuplicateFinderResults.xaml
    /// </summary>
    public partial class DuplicateFinderResults : UserControl, IHasDataContext
    {
        /// <summary>
        /// Stored only when the constructor finds it; otherwise GetOuterScrollViewer searches the
        /// visual tree again on each call.
        /// </summary>
        private ScrollViewer _outerScrollViewer;
        /// <summary>
        /// Set on MouseEnter and cleared on MouseLeave; while it is null, wheel input goes straight
        /// to the outer viewer.
        /// </summary>
        private ScrollViewer _innerScrollViewerToMove;

        [Dependency]
        public IUnityContainer Container
        {
            set => UnityResolutionExtensions.SetDataContext(this, value);
        }

        public DuplicateFinderResults()
        {
            InitializeComponent();
            // If the visual tree is not built yet, this stores null and later calls repeat the
            // search.
            _outerScrollViewer = GetOuterScrollViewer();
        }

        private ScrollViewer GetOuterScrollViewer()
        {
            if (_outerScrollViewer != null) return _outerScrollViewer;
            // Walks from Items to its first child Border and then to that Border's first child,
            // which must be a ScrollViewer; any other shape yields null.
            if (VisualTreeHelper.GetChildrenCount(Items) > 0)
            {
                var child = VisualTreeHelper.GetChild(Items, 0);

                if (child is Border border && VisualTreeHelper.GetChildrenCount(border) > 0)
                {
                    var child2 = VisualTreeHelper.GetChild(Items, 0);
                    if (child2 is Border border1)
                    {
                        var child3 = VisualTreeHelper.GetChild(border1, 0);
                        if (child3 is ScrollViewer viewer) return viewer;
                    }
                }
            }

            return null;
        }

        private void Items_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var scrollViewer = GetOuterScrollViewer();
            // A visible vertical scrollbar gets 7 units of right padding; a missing viewer, or a
            // hidden or collapsed bar, resets the padding to zero.
            if (scrollViewer?.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                Items.Padding = new Thickness(0, 0, 7.0, 0);
            }
            else
            {
                Items.Padding = new Thickness(0, 0, 0, 0);
            }
        }

        private void FilterItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
            => GetOuterScrollViewer()?.ScrollToTop();

        private void DuplicateFileItems_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same Border-then-ScrollViewer walk as GetOuterScrollViewer, applied to the hovered
            // ListView; the target stays unchanged if the shape differs.
            if (VisualTreeHelper.GetChildrenCount((sender as ListView)) > 0)
            {
                var child = VisualTreeHelper.GetChild(sender as ListView, 0);
                if (child is Border border && VisualTreeHelper.GetChildrenCount(border) > 0)
                {
                    var child1 = VisualTreeHelper.GetChild(sender as ListView, 0);
                    if (child1 is Border innerBorder)
                    {
                        var scrollViewer = VisualTreeHelper.GetChild(innerBorder, 0);
                        if (scrollViewer is ScrollViewer)
                        {
                            _innerScrollViewerToMove = (ScrollViewer) scrollViewer;
                        }
                    }
                }
            }
        }

        private void Items_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marked handled first, so default scrolling never runs, even for a zero delta or when
            // both viewers are at their limit.
            e.Handled = true;
            if (e.Delta == 0) return;
            // A negative delta scrolls down. For example, an inner viewer at offset 40 with
            // ScrollableHeight 40 is at its bottom, so the outer viewer gets LineDown instead.
            // Each event moves one line, whatever the size of the delta.
            if (e.Delta < 0)
            {
                if (_innerScrollViewerToMove != null &&
                    _innerScrollViewerToMove.ContentVerticalOffset != _innerScrollViewerToMove.ScrollableHeight)
                {
                    _innerScrollViewerToMove.LineDown();
                    return;
                }

                var scrollViewer = GetOuterScrollViewer();
                if (scrollViewer != null && scrollViewer.ContentVerticalOffset != scrollViewer.ScrollableHeight)
                {
                    scrollViewer.LineDown();
                    return;
                }
            }
            else
            {
                if (_innerScrollViewerToMove != null && _innerScrollViewerToMove.ContentVerticalOffset != 0)
                {
                    _innerScrollViewerToMove.LineUp();
                    return;
                }

                var scrollViewer = GetOuterScrollViewer();
                if (scrollViewer != null && scrollViewer.ContentVerticalOffset != 0)
                {
                    scrollViewer?.LineUp();
                }
            }
        }

        private void DuplicateFileItems_MouseLeave(object sender, MouseEventArgs e)
        {
            _innerScrollViewerToMove = null;
        }

        object IHasDataContext.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }
    }
}
