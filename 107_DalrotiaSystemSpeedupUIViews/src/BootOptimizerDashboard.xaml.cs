/*
 * Draws the boot-time history chart: once Unity supplies the view model, it lays out the date
 * labels and then redraws one dot per history point whenever HistoryPoints raises Changed. Each
 * dot carries a tooltip with the boot's date, its duration and, when allowed, a reason line chosen
 * by comparing it with another BootHistory entry. Dots and BootHistory run in opposite order, so
 * point i reads entry count - i - 1. The scroll viewer returns to the top on load.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Microsoft.Practices.Unity;

#endregion

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class BootOptimizerDashboard : IHasDataContext, ISetScrollPosition
    {
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                // The DataContext must be set first, because DrawDaysGrid binds its labels to
                // this.DataContext as it is at that moment and the Changed subscription reads the
                // view model from it.
                this.SetDataContext(value);
                DrawDaysGrid();
                (this.DataContext as BootOptimizerDashboardViewModel).HistoryPoints.Changed += HistoryPoints_Changed;
            }
        }

        private void HistoryPoints_Changed(object sender, EventArgs e)
        {
            // A null collection leaves the previously drawn dots in place.
            if ((this.DataContext as BootOptimizerDashboardViewModel).HistoryPoints == null)
            {
                return;
            }

            int item = 0;
            int totalItems = (this.DataContext as BootOptimizerDashboardViewModel).HistoryPoints.Count;
            // Every change rebuilds all the dots, so no old paths or tooltips are kept.
            this.DataPointsGrid.Children.Clear();

            foreach (Point point in (this.DataContext as BootOptimizerDashboardViewModel).HistoryPoints)
            {
                // The skipped point still advances item, so the remaining points keep their
                // BootHistory index: with 8 points, item 1 reads BootHistory[6] and compares it
                // with BootHistory[7].
                if (item == 0 && totalItems == 8)
                {
                    // When the dashboard is about to switch to 7 days we need to hide the oldest point
                    item += 1;
                    continue;
                }

                PointCollection dataPoint = new PointCollection { point };
                // The first figure is a zero-length stroked line at the point, which thickness 8
                // and round caps turn into a dot. The second figure runs through HistoryScale
                // unstroked, so it stays invisible but widens the geometry's bounds, and
                // Stretch.Fill then scales every path against the same extent.
                PathGeometry pathGeometry = new PathGeometry(new PathFigureCollection { new PathFigure(point, new PathSegmentCollection { new PolyLineSegment(dataPoint, true) }, false), new PathFigure(new Point(0, 0), new PathSegmentCollection { new PolyLineSegment((this.DataContext as BootOptimizerDashboardViewModel).HistoryScale, false) }, false) });

                Path path = new Path()
                {
                    Data = pathGeometry,
                    Stretch = Stretch.Fill,
                    Stroke = (Brush)Application.Current.Resources["PrimaryBrush"],
                    StrokeDashCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeThickness = 8,
                };

                BootOptimizerDashboardViewModel viewModel = this.DataContext as BootOptimizerDashboardViewModel;
                KeyValuePair<DateTime, Tuple<uint, BootTimeReason>> bootPair = viewModel.BootHistory[totalItems - item - 1];
                // Zero means there is no boot to compare with, and BootTimeInfoShouldBeShown
                // treats that as a reason to show the reason line.
                uint previousBootTime = 0;

                try
                {
                    int position = totalItems - item;

                    if (bootPair.Value.Item2 == BootTimeReason.HibernationResume)
                    {
                        int offsetForHibernateResume = 5;
                        // Normally the comparison entry is one index higher; for a hibernation
                        // resume it is five higher. With 7 points, item 2 reads entry 4 and
                        // compares it with entry 9, which fails the range check and yields 0.
                        position = totalItems - item - 1 + offsetForHibernateResume;
                    }

                    // Only indexes 0 to 7 are read. Anything else, or an exception from a shorter
                    // BootHistory, gives 0.
                    if (position >= 0 && position < 8)
                    {
                        previousBootTime = viewModel.BootHistory[position].Value.Item1;
                    }
                    else
                    {
                        previousBootTime = 0;
                    }
                }
                catch
                {
                    previousBootTime = 0;
                }

                path.ToolTip = this.CreateToolTip(bootPair, previousBootTime);

                this.DataPointsGrid.Children.Add(path);

                item += 1;
            }
        }

        /// <summary>
        /// Builds a centered stack of up to three lines: date and time, boot duration, and an
        /// optional reason line with an icon.
        /// </summary>
        public ToolTip CreateToolTip(KeyValuePair<DateTime, Tuple<uint, BootTimeReason>> pair, uint previousBootTime)
        {
            DateTime currentBootDate = pair.Key;
            // Boots from today show the localized word for today instead of a date; both forms get
            // the hour and minute appended in 24-hour format.
            string dateText = currentBootDate.Date != DateTime.Today
                ? currentBootDate.ToString(Dalrotia.SystemSpeedup.UI.Resources.Text.Localization.DayMonthDateFormatString, CultureInfo.InvariantCulture)
                : Dalrotia.SystemSpeedup.UI.Resources.Text.Localization.Today;
            dateText = dateText + " " + currentBootDate.ToString("HH:mm");

            StackPanel stackPanel = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };

            TextBlock dateTextBlock = new TextBlock
            {
                Text = dateText,
                Style = (Style)this.FindResource("BootOptimizerGraphToolTipTextStyle")
            };

            stackPanel.Children.Add(dateTextBlock);

            TextBlock bootTimeTextBlock = new TextBlock
            {
                Text = string.Format(Dalrotia.SystemSpeedup.UI.Resources.Text.Localization.BenefitsTimeFormat, (pair.Value.Item1)),
                Style = (Style)this.FindResource("BootOptimizerGraphToolTipTextBoldBlueStyle")
            };

            stackPanel.Children.Add(bootTimeTextBlock);

            Dictionary<BootTimeReason, string> reasonDictionary = (this.DataContext as BootOptimizerDashboardViewModel).ReasonDictionary;
            BootTimeReason currentBootTimeReason = pair.Value.Item2;
            // The reason line needs both an entry for this reason in ReasonDictionary and approval
            // from BootTimeInfoShouldBeShown. A reason missing from the dictionary is skipped.
            if (reasonDictionary.ContainsKey(currentBootTimeReason) &&
                this.BootTimeInfoShouldBeShown(pair.Value.Item1, currentBootTimeReason, previousBootTime))
            {
                TextBlock info = new TextBlock
                {
                    Style = (Style)this.FindResource("BootOptimizerGraphToolTipTextStyle"),
                    Margin = new Thickness(8, 0, 8, 3)
                };

                info.Inlines.Add(new Run("\uE009") { Style = (Style)this.FindResource("BootOptimizerGraphToolTipIconStyle") });
                info.Inlines.Add(new Run(" " + reasonDictionary[currentBootTimeReason]));
                stackPanel.Children.Add(info);
            }

            return new ToolTip
            {
                Content = stackPanel,
                Style = (Style)this.FindResource("NoArrowToolTipStyle"),
                Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse // Show the tooltip right upon the mouse pointer
            };
        }

        /// <summary>
        /// With no previous time, the reason is shown. For a hibernation resume or a fresh install,
        /// it is shown only when this boot was faster; for a regular boot, only when it was equal
        /// or slower. For example, a regular boot of 40 after 35 shows it, but 30 after 35 does
        /// not. Any other reason is never shown.
        /// </summary>
        private bool BootTimeInfoShouldBeShown(uint currentTime, BootTimeReason currentReason, uint previousTime)
        {
            if (previousTime == 0)
            {
                return true;
            }

            if (currentReason == BootTimeReason.HibernationResume || currentReason == BootTimeReason.FreshInstall)
            {
                return currentTime < previousTime;
            }

            return currentReason == BootTimeReason.Regular && !(currentTime < previousTime);
        }

        /// <summary>
        /// Creates the graphic
        /// </summary>
        public BootOptimizerDashboard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Draw the days text of the graph
        /// </summary>
        private void DrawDaysGrid()
        {
            // Builds ten columns: a 2* first column, seven 4* date columns, a 1.2* column and a
            // final unlabelled 1* column. The first and ninth columns get empty text blocks.
            var grid = new Grid();
            
            Grid.SetRow(grid, 1);

            for (int columns = 8, column = 0; column <= columns; column++)
            {
                var columnDefinition = new ColumnDefinition();

                var txtMonth = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    Style = (Style)Application.Current.Resources["LightSmallText"],
                    Foreground = (Brush)Application.Current.Resources["SecondaryBrush"],
                    Margin = new Thickness(0, 30, 0, 0)
                };

                if (column == columns)
                {
                    columnDefinition.Width = new GridLength(1.2, GridUnitType.Star);
                }
                else if (column % columns == 0)
                {
                    columnDefinition.Width = new GridLength(2, GridUnitType.Star);
                }
                else
                {
                    columnDefinition.Width = new GridLength(4, GridUnitType.Star);
                    // Column 1 binds BootHistory[6].Key and column 7 binds BootHistory[0].Key. The
                    // source is fixed to the DataContext at draw time, so later DataContext
                    // changes are not followed.
                    var binding = new System.Windows.Data.Binding
                    {
                        Source = this.DataContext,
                        Path = new PropertyPath($"BootHistory[{columns - column - 1}].Key"),
                        Mode = System.Windows.Data.BindingMode.OneWay,
                        UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                        StringFormat = Dalrotia.SystemSpeedup.UI.Resources.Text.Localization.DayMonthDateFormatString
                    };

                    System.Windows.Data.BindingOperations.SetBinding(txtMonth, TextBlock.TextProperty, binding);
                }

                grid.ColumnDefinitions.Add(columnDefinition);
                Grid.SetColumn(txtMonth, column);
                grid.Children.Add(txtMonth);
            }

            var columnDef = new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            };
            grid.ColumnDefinitions.Add(columnDef);


            GraphicGrid.Children.Add(grid);
        }

        /// <summary>
        /// previousView is ignored, and the scroll viewer always jumps to its start.
        /// </summary>
        public void ScrollToTop(string previousView)
        {
            this.ScrollViewer.ScrollToHome();
        }

        private void BootOptimizerDashboard_OnLoaded(object sender, RoutedEventArgs e)
        {
            ScrollToTop(null);
        }
    }
}
