/*
 * Draws a boot-time history chart in code-behind for the dashboard view. The Unity-injected
 * container sets the view model as the data context, then the date column grid is built and the
 * view subscribes to the view model's HistoryPoints.Changed event. Each change rebuilds one round,
 * thick dot path per history point inside DataPointsGrid. Dates and tooltip values are read from
 * BootHistory in reverse index order, so the rightmost column maps to entry 0.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Dalrotia.Optimizer.Infrastructure.Common.Exceptions;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels;
using Microsoft.Practices.Unity;
using System.Windows.Media.Effects;
using Dalrotia.Optimizer.UI.Views.Pages.BootOptimizer;
using Dalrotia.Optimizer.UI.Resources;
using Dalrotia.Optimizer.UI.Resources.Text;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>
    /// Interaction logic for BootOptimizerDashboard.xaml
    /// </summary>
    public partial class BootOptimizerDashboard : UserControl, IHasDataContext
    {
        /// <summary>
        /// Constructor. Initialises the Windows components.
        /// </summary>
        public BootOptimizerDashboard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the data context to a value built by Unity.
        /// </summary>
        /// <param name="value">The ViewModel value built by Unity.</param>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                // The data context must be set first: DrawDaysGrid uses it as the binding source,
                // and the subscription below casts it to the dashboard view model.
                this.SetDataContext(value);
                DrawDaysGrid();
                (this.DataContext as BootOptimizerDashboardViewModel).HistoryPoints.Changed += new EventHandler(HistoryPoints_Changed);

            }
        }

        private void HistoryPoints_Changed(object sender, EventArgs e)
        {
            if ((this.DataContext as BootOptimizerDashboardViewModel).HistoryPoints == null)
                return;
            int count = 0;
            int totalcount = (this.DataContext as BootOptimizerDashboardViewModel).HistoryPoints.Count;
            // Every change discards all previous dot paths and redraws from the full point list.
            this.DataPointsGrid.Children.Clear();
            foreach (System.Windows.Point point in (this.DataContext as BootOptimizerDashboardViewModel).HistoryPoints)
            {
                // With exactly 8 points the first one is skipped, so at most 7 dots are drawn,
                // matching the 7 dated columns.
                if (count == 0 && totalcount == 8)
                {
                    count++;
                    continue;
                }
                System.Windows.Media.PathFigureCollection pathFigureCollection = new System.Windows.Media.PathFigureCollection();
                System.Windows.Media.PointCollection polyLinePointCollection = new System.Windows.Media.PointCollection();
                polyLinePointCollection.Add(point);
                // The first figure is a zero-length polyline at the point; with round caps and
                // thickness 8 it renders as a dot.
                pathFigureCollection.Add(new System.Windows.Media.PathFigure(point, new System.Windows.Media.PathSegmentCollection(){
									new System.Windows.Media.PolyLineSegment(polyLinePointCollection,true)
								}, false));
                // The second, unstroked figure runs from the origin through HistoryScale so every
                // path's geometry spans the same extent; with Stretch.Fill each dot is then scaled
                // against a shared frame instead of its own single point.
                pathFigureCollection.Add(new System.Windows.Media.PathFigure(new System.Windows.Point(0, 0), new System.Windows.Media.PathSegmentCollection(){
									new System.Windows.Media.PolyLineSegment((this.DataContext as BootOptimizerDashboardViewModel).HistoryScale,false)
								}, false));
                
                System.Windows.Media.PathGeometry pathGeometry = new System.Windows.Media.PathGeometry(pathFigureCollection);
                Path path = new Path();
                path.Data = pathGeometry;
                path.Stretch = System.Windows.Media.Stretch.Fill;
                path.Stroke = (Brush)Application.Current.Resources["PrimaryBrush"];
                path.StrokeDashCap = PenLineCap.Round;
                path.StrokeEndLineCap = PenLineCap.Round;
                path.StrokeStartLineCap = PenLineCap.Round;
                path.StrokeThickness = 8;

                // Index runs backwards. With 8 points, the first drawn point has count 1 and reads
                // entry 6, and the last has count 7 and reads entry 0. With 5 points, the first
                // point reads entry 4.
                KeyValuePair<DateTime, uint> historytime = (this.DataContext as BootOptimizerDashboardViewModel).BootHistory[totalcount - count - 1];
                DateTime time = historytime.Key;
                // Entries from today show the localized "today" word instead of a day/month date;
                // the time is always appended.
                string date = time.Date != DateTime.Today ? time.ToString(Localization.DayMonthDateFormatString) : Localization.Today;
                date += " " + time.ToString("HH:mm");

                path.ToolTip = date + "\n" + (this.DataContext as BootOptimizerDashboardViewModel).BootHistory[totalcount - count - 1].Value + " " + Localization.BootTimeUnits;
                this.DataPointsGrid.Children.Add(path);
                count++;
            }
        }

        /// <summary>
        /// Builds a grid of 10 star-sized columns in row 1 of GraphicGrid and binds date labels to
        /// the view model's BootHistory keys.
        /// </summary>
        private void DrawDaysGrid()
        {
            Grid grid = new Grid();
            Grid.SetRow(grid, 1);
            ColumnDefinition cd;
            // create a column with daily data dates
            int maxCount = 8;
            // Runs 9 times, for i from 0 to 8; only i from 1 to 7 get a date binding.
            for (int i = 0; i <= maxCount; i++)
            {
                cd = new ColumnDefinition();
                var textBlock = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    Style = (Style)Application.Current.Resources["LightSmallText"],
                    Foreground = (Brush)Application.Current.Resources["SecondaryBrush"],
                    Margin = new Thickness(0, 30, 0, 0)
                };

                if (i == maxCount)
                {
                    // The last column's label stays empty.
                    cd.Width = new GridLength(1.2, GridUnitType.Star);
                }
                else if (i % maxCount == 0)
                {
                    // Inside the loop this branch is reached only when i is 0, giving an empty,
                    // narrower leading column.
                    cd.Width = new GridLength(2, GridUnitType.Star);
                }
                else
                {
                    cd.Width = new GridLength(4, GridUnitType.Star);
                    System.Windows.Data.Binding dateBinding = new System.Windows.Data.Binding();
                    // The source is the data context at this moment; a later data context is not
                    // picked up by these bindings.
                    dateBinding.Source = this.DataContext;
                    // Reversed like the tooltips: i = 1 binds entry 6 and i = 7 binds entry 0.
                    dateBinding.Path = new PropertyPath("BootHistory[" + (maxCount - i - 1) + "].Key");
                    dateBinding.Mode = BindingMode.OneWay;
                    dateBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    dateBinding.StringFormat = Localization.DayMonthDateFormatString;
                    BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, dateBinding);
                }

                grid.ColumnDefinitions.Add(cd);
                Grid.SetColumn(textBlock, i);
                grid.Children.Add(textBlock);
            }

            //add one more column for narrow down the first 2 columns and leave last free column
            cd = new ColumnDefinition();
            // This tenth column gets no label; it only adds a 1-star share of the width.
            cd.Width = new GridLength(1, GridUnitType.Star);

            grid.ColumnDefinitions.Add(cd);
            GraphicGrid.Children.Add(grid);

        }
    }
}
