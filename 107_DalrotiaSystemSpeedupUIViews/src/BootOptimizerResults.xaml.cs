/*
 * Shows the boot optimizer results. When the view model reports that no optimization is possible,
 * it draws an animated white curved arrow whose tip sits near the top-left of its grid cell.
 * Loading subscribes to the view model's PropertyChanged event; the handler creates the named Path
 * once, recomputes its geometry, animates it in and hides it 2.5 s later. Size changes recompute
 * the geometry from the window size and the measured text, and unloading removes the subscription.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;
using Brushes = System.Windows.Media.Brushes;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class BootOptimizerResults : IHasDataContext
    {
        public BootOptimizerResults()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity sets this setter-only property during build-up because of the Dependency
        /// attribute.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set { this.SetDataContext(value); }
        }

        private void BootOptimizerResults_OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as BootOptimizerResultsViewModel;
            if (vm == null) return;

            vm.PropertyChanged += OnPropertyChanged;
            
            // If the value is already false, no change event will follow, so the handler is called
            // directly after 600 ms, marshalled back through the dispatcher.
            if (!vm.OptimizationPossible)
            {
                TaskFactory.Start("ShowArrowDelayed", () =>
                {
                    System.Threading.Thread.Sleep(600);
                    Application.Current.Dispatcher.Invoke(() => OnPropertyChanged(vm, new PropertyChangedEventArgs("OptimizationPossible")));
                });
            }
        }

        /// <summary>
        /// The arrow appears only while OptimizationPossible is false; looking the Path up by name
        /// lets later notifications reuse one element.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "OptimizationPossible")
            {
                var vm = sender as BootOptimizerResultsViewModel;
                if (vm == null || vm.OptimizationPossible) return;

                // get the arrow
                var arrow = LogicalTreeHelper.FindLogicalNode(grid, "Arrow") as Path;
                
                // create if not created
                if (arrow == null)
                {
                    const int offsetX = 100;
                    const int offsetY = 5;
                    // A single 400-unit dash and 400-unit gap, both scaled by StrokeThickness, let
                    // the dash-offset animation below reveal the stroke gradually.
                    arrow = new Path
                    {
                        Name = "Arrow",
                        Margin = new Thickness(offsetX, offsetY, 0, 0),
                        StrokeDashArray = new DoubleCollection { 400, 400 },
                        StrokeDashCap = PenLineCap.Round,
                        StrokeStartLineCap = PenLineCap.Round,
                        StrokeDashOffset = 0,
                        StrokeThickness = 3,
                        Stroke = new SolidColorBrush(Colors.White),
                    };
                    arrow.SetValue(Grid.RowSpanProperty, 2);
                    grid.Children.Add(arrow);
                }
                // update its geometry and position
                UpdateArrowGeometry(this, vm);
                
                var theArrow = LogicalTreeHelper.FindLogicalNode(grid, "Arrow") as Path;
                if (theArrow != null)
                {
                    theArrow.Visibility = Visibility.Visible;

                    // Sliding the dash offset from 400 to 0 over one second makes the arrow appear
                    // to be drawn; HoldEnd keeps the offset at 0 afterwards.
                    var theArrowPathAnimation = new DoubleAnimation(400, 0, new Duration(TimeSpan.FromSeconds(1))) { FillBehavior = FillBehavior.HoldEnd };
                    theArrow.BeginAnimation(Path.StrokeDashOffsetProperty, theArrowPathAnimation);

                    TaskFactory.Start("HideArrow", () =>
                    {
                        System.Threading.Thread.Sleep(2500);
                        Application.Current.Dispatcher.Invoke(() => theArrow.Visibility = Visibility.Hidden);
                    });
                }
            }
        }

        /// <summary>
        /// Evaluates the quadratic Bezier p[0], p[1], p[2] at t = 15 / chord length, multiplied by
        /// √k when k &gt; 1; for example, a chord of 150 with k = 4 gives t = 0.2. The caller
        /// passes the curve reversed, so the point lies near the tip and serves as the barb base.
        /// </summary>
        private static Point GetArrowEndsCenter(Point[] p, double k)
        {
            var length = Math.Sqrt(Math.Pow((p[0].X - p[2].X), 2) + Math.Pow((p[0].Y - p[2].Y), 2));
            var t = 15 / length;
            if (k > 1)
                t *= Math.Sqrt(k);
            

            var newPointX = (1 - t) * (1 - t) * p[0].X + 2 * (1 - t) * t * p[1].X + t * t * p[2].X;
            var newPointY = (1 - t) * (1 - t) * p[0].Y + 2 * (1 - t) * t * p[1].Y + t * t * p[2].Y;

            return new Point(newPointX, newPointY);
        }

        /// <summary>
        /// Returns the two points 10 units either side of p2 on the perpendicular to p1–p2. For a
        /// horizontal line, m = 0 and Atan(-∞) = -π/2, so dx ≈ 0, dy = -10 and the barbs sit above
        /// and below p2; a vertical line gives dx = 10, dy = 0.
        /// </summary>
        private static Point[] GetArrowEnds(Point p1, Point p2)
        {
            const double size = 10;

            var m = (p2.Y - p1.Y) / (p2.X - p1.X);
            var dy = Math.Sin(Math.Atan(-1 / m)) * size;
            var dx = Math.Cos(Math.Atan(-1 / m)) * size;
            return new[] { new Point(p2.X - dx, p2.Y - dy), new Point(p2.X + dx, p2.Y + dy) };
        }


        private static void UpdateArrowGeometry(BootOptimizerResults control, BootOptimizerResultsViewModel vm)
        {
            if (control == null || vm == null || Application.Current.MainWindow == null) return;

            var arrow = LogicalTreeHelper.FindLogicalNode(control.grid, "Arrow") as Path;
            if (arrow == null) return;

            const int offsetX = 100;
            const int offsetY = 5;
            
            // theWidthX is half of what remains of the window width after the wider text (capped
            // at the panel's MaxWidth) and 80 units; theHeightY is half the window height beyond
            // 420.
            var textWidth = Math.Max(GetTextWidth(vm.NoEntriesFound, control.TxtNoEntriesTitle), GetTextWidth(vm.NoEntriesFoundSubtitle, control.TxtNoEntriesText));
            textWidth = Math.Min(textWidth, control.pnlNoEntries.MaxWidth);
            
            var windowWidth = Application.Current.MainWindow.ActualWidth;
            var windowHeight = Application.Current.MainWindow.ActualHeight;
            var theWidthX = (windowWidth - 80 - textWidth) / 2;
            var theHeightY = (windowHeight - 420 ) / 2;

            var theAdjust = 0.0;
            // Below 160, the start is moved right by up to 80 and the margin left by the same
            // amount, keeping the start in place while the tip moves left. For example, window 900
            // and text 600 give theWidthX 110, theAdjust -50, then theWidthX 160 and margin 50;
            // the start lands at 50 + 70 = 120 and the tip at 60 instead of 110.
            if (theWidthX < 160)
            {
                // the point end will be beyond the width
                theAdjust = Math.Max(-80, theWidthX - 160);
                theWidthX -= theAdjust;
            }
            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                // Subtracting the offsets cancels the margin, so p1 sits at theWidthX + theAdjust
                // + 10, theHeightY within the cell. p2 lies at a fifth of p1's x and 10% of
                // theHeightY higher, bowing the curve up toward the tip p3.
                var p1 = new Point(theWidthX - offsetX + 10, theHeightY - offsetY);
                var p2 = new Point((theWidthX - offsetX + 10) / 5, theHeightY - offsetY - theHeightY * 0.1);
                var p3 = new Point(10, 1);
                ctx.BeginFigure(p1, true /* is filled */, false /* is closed */);
                var k = theWidthX / theHeightY;
                ctx.QuadraticBezierTo(p2, p3, true, true);                
                
                var theCenter = GetArrowEndsCenter(new[] { p3, p2, p1 }, k);
                var arrows = GetArrowEnds(p3, theCenter);
                                
                // From the tip, the open figure runs to one barb end, back to the tip and on to
                // the other, drawing the head with the same stroke.
                ctx.LineTo(arrows[0], true, true);
                ctx.LineTo(p3, true, true);
                ctx.LineTo(arrows[1], true, true);
            }

            arrow.Data = geometry;
            arrow.Margin = new Thickness(offsetX + theAdjust, offsetY, 0, 0);            
        }

        private void BootOptimizerResults_OnUnloaded(object sender, RoutedEventArgs e)
        {
            var control = sender as BootOptimizerResults;
            if (control == null) return;

            var vm = control.DataContext as BootOptimizerResultsViewModel;
            if (vm == null) return;


            vm.PropertyChanged -= OnPropertyChanged;
        }

        private static double GetTextWidth(string text, TextBlock control)
        {
            var thisFormattedText = new FormattedText(text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch),
                control.FontSize,
                Brushes.Black,
                new NumberSubstitution(),
                TextFormattingMode.Ideal);

            return thisFormattedText.Width;
        }

        /// <summary>
        /// MaxWidth must be set first because UpdateArrowGeometry caps the measured text width at
        /// it.
        /// </summary>
        private void BootOptimizerResults_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            pnlNoEntries.MaxWidth = ActualWidth - 300;
            UpdateArrowGeometry(this, DataContext as BootOptimizerResultsViewModel);
        }
    }
}
