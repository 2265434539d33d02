/*
 * Runs a horizontal carousel of disk overview items with left and right buttons, and sets the
 * spacing between the items. _currentItem is the index of the first visible item and
 * _visibleItemsCount is how many items fit. Each step shifts the panel's left margin by one item
 * pitch from GetDelta, animated over half a second; steps requested during an animation are queued
 * and played in order. OnSizeChanged recomputes how many items fit and adjusts the position and
 * the buttons. CalculateIndent, which also runs when ListOfDisksChanged changes, sets the item
 * margins, and with three or fewer items nothing scrolls and the items are spread evenly.
 */
namespace Dalrotia.SystemSpeedup.UI.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for DisksStatusControl.xaml
    /// </summary>
    public partial class DisksStatusControl : UserControl
    {
        public static readonly DependencyProperty ListOfDisksChangedProperty = DependencyProperty.Register(
            "ListOfDisksChanged",
            typeof(bool),
            typeof(DisksStatusControl),
            new PropertyMetadata(false, OnListOfDisksChanged));

        /// <summary>
        /// Any change of the flag, whether to true or false, re-runs the margin layout; the value
        /// itself is ignored.
        /// </summary>
        private static void OnListOfDisksChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as DisksStatusControl)?.CalculateIndent();
        }
	
	    public bool ListOfDisksChanged
	    {
	        get
	        {
	            return (bool)this.GetValue(ListOfDisksChangedProperty); 
	        }

	        set
	        {
	            this.SetValue(ListOfDisksChangedProperty, value);
	        }
	    }

	    /// <summary>
	    /// Index of the leftmost visible item.
	    /// </summary>
	    private int _currentItem;
        /// <summary>
        /// Starts at 3 until OnSizeChanged measures the available width.
        /// </summary>
        private int _visibleItemsCount = 3;

        /// <summary>
        /// Offsets that wait for the running animation to finish, applied one at a time in order.
        /// </summary>
        private readonly Queue<double> _moveQueue = new Queue<double>();
        private bool _isMoving;

        /// <summary>
        /// Cached item pitch, where -1 means it has not been measured yet.
        /// </summary>
        private double _delta = -1;

        public DisksStatusControl()
        {
            this.InitializeComponent();
        }

        #region circular carousel implementation

        /// <summary>
        /// The pitch is taken from the second container because its left margin is the gap between
        /// items, unlike the first item's margin. Example: a width of 150 and a margin of 72 give a
        /// pitch of 222. With fewer than two items the method returns 1 without caching it, so a
        /// later call can still measure.
        /// </summary>
        private double GetDelta()
        {
            if (this._delta > 0)
            {
                return this._delta;
            }

            if (this.DiskOverviewPanel.Items.Count < 2)
            {
                return 1;
            }

            var cont = (FrameworkElement)this.DiskOverviewPanel.ItemContainerGenerator.ContainerFromIndex(1);
            this._delta = cont.ActualWidth + cont.Margin.Left;
            return this._delta;
        }

        private void btnNavigateRightClick(object sender, RoutedEventArgs e)
        {
            // Stops when the last item is already visible. Example: with 5 items, 3 visible and a
            // first index of 1, 1+3=4 is below 5, so the index moves to 2; then 2+3=5 disables the
            // right button.
            if (this._currentItem + this._visibleItemsCount >= this.DiskOverviewPanel.Items.Count)
            {
                return;
            }

            this.btnNavigateLeft.IsEnabled = true;
            this._currentItem++;
            if (this._currentItem + this._visibleItemsCount >= this.DiskOverviewPanel.Items.Count)
            {
                this.btnNavigateRight.IsEnabled = false;
            }

            // A negative offset slides the panel left to reveal the next item.
            this.MoveDiskOverview(-this.GetDelta());
        }

        private void btnNavigateLeftClick(object sender, RoutedEventArgs e)
        {
            if (this._currentItem == 0)
            {
                return;
            }
            this.btnNavigateRight.IsEnabled = true;
            this._currentItem--;
            if (this._currentItem == 0)
            {
                this.btnNavigateLeft.IsEnabled = false;
            }

            this.MoveDiskOverview(this.GetDelta());
        }

        private void MoveDiskOverview(double offset)
        {
            // Offsets are queued because Margin reads the in-progress animated value while an
            // animation runs, so a base computed now would be wrong. The Completed handler replays
            // the queue.
            if (this._isMoving)
            {
                this._moveQueue.Enqueue(offset);
                return;
            }

            this._isMoving = true;

            var offsetValue = this.DiskOverviewPanel.Margin.Left + offset;

            var oldMargin = this.DiskOverviewPanel.Margin;
            var newMargin = new Thickness(
                offsetValue, this.DiskOverviewPanel.Margin.Top, this.DiskOverviewPanel.Margin.Right, this.DiskOverviewPanel.Margin.Bottom);

            var marginAnimation = new ThicknessAnimation(oldMargin, newMargin, new Duration(TimeSpan.FromSeconds(0.5)));

            marginAnimation.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };

            // Starts the next queued offset once this animation finishes, so that offset is added
            // to the final margin this animation reached.
            marginAnimation.Completed += (sender, args) =>
            {
                this._isMoving = false;
                if (!this._moveQueue.Any())
                {
                    return;
                }

                var nextOffset = this._moveQueue.Dequeue();
                this.MoveDiskOverview(nextOffset);
            };
            this.DiskOverviewPanel.BeginAnimation(MarginProperty, marginAnimation);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CalculateIndent();
            // Three or fewer items never scroll, so only the indent is updated.
            if (this.DiskOverviewPanel.Items.Count <= 3)
            {
                return;
            }

            // 16 is subtracted from the new width before dividing by the pitch. Example: a width
            // of 700 and a pitch of 222 give 684/222 = 3.08, so 3 items fit.
            var itemCount = (int)Math.Truncate((e.NewSize.Width - 16 ) / this.GetDelta());
            if (itemCount == this._visibleItemsCount)
            {
                return;
            }

            if (itemCount > this._visibleItemsCount)
            {
                if (this._currentItem > 0)
                {
                    // When more items fit and the view is scrolled, the panel slides back by the
                    // growth, but not past the first item. Example: with 6 items, a first index of
                    // 3 and the visible count going from 3 to 4, the offset is 1, the first index
                    // becomes 2 and the panel moves right by one pitch.
                    var offset = Math.Min(itemCount - this._visibleItemsCount, this._currentItem);
                    this._currentItem -= offset;
                    this._visibleItemsCount = itemCount;

                    if (this._currentItem == 0)
                    {
                        this.btnNavigateLeft.IsEnabled = false;
                    }
                    this.MoveDiskOverview(offset * this.GetDelta());
                }
                // The right button stays enabled only while items remain beyond the visible
                // window.
                this.btnNavigateRight.IsEnabled = (itemCount + this._currentItem < this.DiskOverviewPanel.Items.Count);
            }
            else
            {
                this.btnNavigateRight.IsEnabled = (itemCount < this.DiskOverviewPanel.Items.Count);
            }

            this._visibleItemsCount = itemCount;
            // Both buttons share one visibility and are hidden only when neither of them can move.
            this.btnNavigateLeft.Visibility = this.btnNavigateLeft.IsEnabled || this.btnNavigateRight.IsEnabled
                                              ? Visibility.Visible
                                              : Visibility.Collapsed;
            this.btnNavigateRight.Visibility = this.btnNavigateLeft.Visibility;
        }

        /// <summary>
        /// Width of one item, read once from the first container and then reused.
        /// </summary>
        private double _elementWidth;
        private void CalculateIndent()
        {
            if (this.DiskOverviewPanel.Items.Count == 0)
            {
                return;
            }
            if (this.DiskOverviewPanel.Items.Count <= 3)
            {
                var firstChild = (FrameworkElement)this.DiskOverviewPanel.ItemContainerGenerator.ContainerFromIndex(0);
                // Containers may not be generated yet, so the layout waits for a later call.
                if (firstChild == null)
                {
                    return;
                }
                if (this._elementWidth < 1)
                {
                    this._elementWidth = firstChild.ActualWidth;
                }
                // Spreads the spare width into count+1 equal gaps, including both ends. Example: a
                // grid 900 wide holding 3 items of width 200 gives (900-600)/4 = 75.
                var indentSize = (this.MainGrid.ActualWidth - this._elementWidth*this.DiskOverviewPanel.Items.Count)/(this.DiskOverviewPanel.Items.Count+1);
                for (var i = 0; i < this.DiskOverviewPanel.Items.Count; i++)
                {
                    firstChild = (FrameworkElement) this.DiskOverviewPanel.ItemContainerGenerator.ContainerFromIndex(i);
                    if (i > 0)
                    {
                        firstChild.Margin = new Thickness(indentSize, 0, 0, 0);
                    }
                    else
                    {
                        // The first item's gap is reduced by the width of the left button's parent
                        // element.
                        firstChild.Margin = new Thickness(indentSize - ((FrameworkElement)this.btnNavigateLeft.Parent).ActualWidth, 0, 0, 0);
                    }
                }
            }
            else
            {
                // With more than three items, the first item keeps its margin and each later item
                // gets a fixed gap of 72, which is the margin GetDelta later reads. The loop stops
                // at the first container that has not been generated.
                for (var i = 1; i < this.DiskOverviewPanel.Items.Count; i++)
                {
                    var child = (FrameworkElement)this.DiskOverviewPanel.ItemContainerGenerator.ContainerFromIndex(i);
                    if (child == null)
                    {
                        return;
                    }
                    child.Margin = new Thickness(72, 0, 0, 0);
                }
            }
        }

        #endregion
    }
}
