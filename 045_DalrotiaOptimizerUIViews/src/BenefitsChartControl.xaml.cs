/*
 * Draws a small history chart of benefit values as a polyline with a dot per real sample, and
 * shows the summed total as formatted text. Setting Points scales the samples into the polyline
 * and pads short histories with baseline entries. It then calls RebuildDots and UpdateValue, which
 * both read the padded list kept in _historyData. BenefitType picks the no-data glyph and how
 * totals and tooltips are formatted, so changing it re-runs the same two methods. HasData switches
 * between the chart canvas and the no-data grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Dalrotia.Optimizer.UI.Styles.Standard;
using Dalrotia.Optimizer.UI.Resources.Text;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>
    /// Interaction logic for BenefitsChartControl.xaml
    /// </summary>
    public partial class BenefitsChartControl : UserControl
    {
        #region members

        /// <summary>
        /// Vertical span of the chart in canvas units; WPF y grows downward, so a y equal to this
        /// value is the baseline and 0 is the top.
        /// </summary>
        private const double ChartHight = 50;
        private const double PointRadius = 4;
        /// <summary>
        /// Number of slots across the canvas width; shorter histories are padded and shifted right
        /// so the newest sample ends at the right edge.
        /// </summary>
        private const int MaxElements = 6;
        private readonly FileSizeConverter _converter = new FileSizeConverter();
        /// <summary>
        /// Padded history last given to RebuildDots; its indices line up with HistoryPoints.Points,
        /// and padding entries carry DateTime.MinValue.
        /// </summary>
        private List<Tuple<long, DateTime>> _historyData = new List<Tuple<long, DateTime>>();

        #endregion

        #region ctors

        public BenefitsChartControl()
        {
            // Tooltips read this plain property, and only a change of PointInfoFormatProperty
            // copies a new format into it.
            PointInfoFormat = "";
            InitializeComponent();
            // Set only after InitializeComponent because the setter touches the named MainCanvas
            // and NoDataGrid elements.
            HasData = false;
        }


        #endregion

        #region dependency properties

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(BenefitsChartControl),
            new PropertyMetadata("", ValueChanged));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(BenefitsChartControl),
                                        new PropertyMetadata("", TitleChanged));

        public static readonly DependencyProperty SubtitleProperty =
            DependencyProperty.Register("Subtitle", typeof(string), typeof(BenefitsChartControl),
                                        new PropertyMetadata("", SubtitleChanged));

        /// <summary>
        /// The default empty list is a single instance shared by every control that never sets
        /// Points.
        /// </summary>
        public static readonly DependencyProperty PointsProperty =
            DependencyProperty.Register("Points", typeof(IEnumerable<Tuple<long, DateTime>>),
            typeof(BenefitsChartControl), new PropertyMetadata(new List<Tuple<long, DateTime>>(), PointsChanged));

        public static readonly DependencyProperty PointInfoFormatProperty =
            DependencyProperty.Register("PointInfoFormat", typeof(string),
                                        typeof(BenefitsChartControl), new PropertyMetadata("{0}\r\n{1}", PointInfoFormatChanged));

        public static readonly DependencyProperty LineColorProperty =
           DependencyProperty.Register("LineColor", typeof(Brush), typeof(BenefitsChartControl),
           new PropertyMetadata(Brushes.White, LineColorChanged));

        public static readonly DependencyProperty NoDataTitleProperty =
            DependencyProperty.Register("NoDataTitle", typeof(string), typeof(BenefitsChartControl),
                                        new PropertyMetadata("", NoDataTitleChanged));

        /// <summary>
        /// The default -1 matches no case, so the no-data glyph keeps its initial look and
        /// ValueToString returns an empty string.
        /// </summary>
        public static readonly DependencyProperty BenefitTypeProperty =
            DependencyProperty.Register("BenefitType", typeof(int), typeof(BenefitsChartControl),
                                        new PropertyMetadata(-1, BenefitTypeChanged));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(BenefitsChartControl));

        static void NoDataTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = obj as BenefitsChartControl;
            if (null != args.NewValue && null != ctrl)
            {
                ctrl.txtNoDataTitle.Text = args.NewValue.ToString();
            }

        }

        /// <summary>
        /// Picks glyph, margin and size of the no-data image per benefit kind; other values leave
        /// the image as it is. Dots and the total are rebuilt afterwards because tooltip and total
        /// text depend on the kind.
        /// </summary>
        static void BenefitTypeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = obj as BenefitsChartControl;
            if (null != args.NewValue && null != ctrl)
            {
                switch ((int)args.NewValue)
                {
                    case 0: // diskspacesaved
                        ctrl.txtNoDataImage.Text = "t";
                        ctrl.txtNoDataImage.Margin = new Thickness(0, 0, 20, 20);
                        ctrl.txtNoDataImage.FontSize = 110d;
                        break;
                    case 1: // timesaved
                        ctrl.txtNoDataImage.Text = "u";
                        ctrl.txtNoDataImage.Margin = new Thickness(0, 0, 25, 20);
                        ctrl.txtNoDataImage.FontSize = 110d;
                        break;
                    case 2: // privacystats
                        ctrl.txtNoDataImage.Text = "s";
                        ctrl.txtNoDataImage.Margin = new Thickness(0, 0, 5, 15);
                        ctrl.txtNoDataImage.FontSize = 120d;
                        break;
                }
                ctrl.RebuildDots(null);
                ctrl.UpdateValue();
            }

        }

        static void ValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = obj as BenefitsChartControl;
            if (null != args.NewValue && null != ctrl)
            {
                ctrl.txtValue.Text = args.NewValue.ToString();
            }
        }

        static void TitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = obj as BenefitsChartControl;
            if (null != args.NewValue && null != ctrl)
            {
                ctrl.txtTitle.Text = args.NewValue.ToString();
            }
        }

        static void SubtitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = obj as BenefitsChartControl;
            if (null != args.NewValue && null != ctrl)
            {
                ctrl.txtSubtitle.Text = args.NewValue.ToString();
            }
        }

        /// <summary>
        /// Scales values between minimum and maximum into 0..ChartHight and spaces them one step
        /// apart. Example with Width 204 and values 10, 20, 30: two baseline entries are prepended
        /// (count 5) and step is 40. The first entry lands at x 0, then x jumps to 80, giving
        /// points (80,50), (120,33.3), (160,16.7) and (200,0).
        /// </summary>
        static void PointsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = obj as BenefitsChartControl;
            if (null != args.NewValue && null != ctrl)
            {
                var data = ((IEnumerable<Tuple<long, DateTime>>)args.NewValue).ToList();
                // Empty input still clears the line, resets _historyData to empty and sets the
                // total for zero before showing the no-data grid.
                if (!data.Any())
                {
                    ctrl.HistoryPoints.Points = new PointCollection();
                    ctrl.RebuildDots(data);
                    ctrl.UpdateValue();
                    ctrl.HasData = false;
                    return;
                }

                var minimum = data.Min(item => item.Item1);
                var maximum = data.Max(item => item.Item1);

                // When every value is equal, the minimum is halved with integer division (100
                // gives 50), so the line sits at the top instead of the baseline; short histories
                // reset minimum to 0 below anyway.
                var allTheSame = data.All(item => data[0].Item1 == item.Item1);
                if (allTheSame)
                {
                    minimum = minimum / 2;
                }

                double scaleFactor = 1.0;

                // Short histories get up to two baseline entries dated DateTime.MinValue and a
                // scale starting at 0; at five items only this first insert applies, and at six or
                // more neither does.
                if (data.Count < MaxElements)
                {
                    minimum = 0;
                    data.Insert(0, new Tuple<long, DateTime>(minimum, DateTime.MinValue));
                }
                if (data.Count < MaxElements)
                {
                    data.Insert(0, new Tuple<long, DateTime>(minimum, DateTime.MinValue));
                }
                // Divides the width minus PointRadius into MaxElements - 1 gaps, so the last slot
                // ends at Width minus PointRadius.
                var step = (ctrl.MainCanvas.Width - PointRadius) / (MaxElements - 1);
                var points = new PointCollection();
                var x = 0d;

                foreach (var item in data)
                {
                    // The first padding entry sits at x 0, then x skips the slots left unfilled,
                    // right-aligning the rest; with exactly MaxElements entries that extra advance
                    // is zero.
                    if (!points.Any() && data[0].Item2 == DateTime.MinValue)
                    {
                        points.Add(new Point(x, ChartHight));
                        x += step * (MaxElements - data.Count);
                    }
                    else if (item.Item2 == DateTime.MinValue)
                    {
                        points.Add(new Point(x, ChartHight));
                    }
                    else
                    {
                        // Guards the division when maximum equals minimum, as with a single zero
                        // value; such points lie on the baseline.
                        var y = maximum == minimum ? ChartHight : ChartHight - (item.Item1 - minimum) * ChartHight / (maximum - minimum);
                        points.Add(new Point(x, y * scaleFactor));
                    }
                    x += step;
                }

                // The polyline is assigned before RebuildDots, which positions dots from
                // HistoryPoints.Points; UpdateValue comes next because it reads the _historyData
                // that RebuildDots stores.
                ctrl.HistoryPoints.Points = points;
                ctrl.RebuildDots(data);
                ctrl.UpdateValue();
                ctrl.HasData = true;
            }
        }


        /// <summary>
        /// Sums only real samples and skips padding, so 0, 0, 10, 20, 30 gives 60, then writes the
        /// formatted text to Value, whose callback updates txtValue.
        /// </summary>
        private void UpdateValue()
        {
            var val = _historyData != null ? _historyData.Sum(item => item.Item2 != DateTime.MinValue ? item.Item1 : 0) : 0;
            Value = ValueToString(val);
        }

        /// <summary>
        /// Formats by BenefitType: 0 through FileSizeConverter with invariant culture, 1 through
        /// the localized time format, 2 as the plain number, and any other value as an empty
        /// string.
        /// </summary>
        private string ValueToString(long value)
        {
            switch (BenefitType)
            {
                case 0: // diskspacesaved
                    return _converter.Convert(value, null, null, System.Globalization.CultureInfo.InvariantCulture).ToString();
                case 1: // timesaved
                    return String.Format(Localization.BenefitsTimeFormat, value);
                case 2: // privacystats
                    return value.ToString();
            }

            return "";
        }


        static void PointInfoFormatChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            var ctrl = obj as BenefitsChartControl;
            if (null != args.NewValue && null != ctrl)
            {
                // Copies the new format into the plain property read by the tooltips, then
                // rebuilds the dots from the stored history.
                ctrl.PointInfoFormat = args.NewValue.ToString();
                ctrl.RebuildDots(null);
            }
        }

        static void LineColorChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            var ctrl = obj as BenefitsChartControl;
            if (null != args.NewValue && null != ctrl)
            {
                ctrl.HistoryPoints.Stroke = (Brush)args.NewValue;
            }
        }

        /// <summary>
        /// Gets or sets the ICommand associated with this instance
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// The Value of the data displayed by the Control
        /// </summary>
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The Title of the control, displayed under the value
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The Subtitle of the control, displayed under the title
        /// </summary>
        public string Subtitle
        {
            get { return (string)GetValue(SubtitleProperty); }
            set { SetValue(SubtitleProperty, value); }
        }

        /// <summary>
        /// The history of the control, in a list of data, time tuples
        /// </summary>
        public IEnumerable<Tuple<long, DateTime>> Points
        {
            get { return (IEnumerable<Tuple<long, DateTime>>)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the format of any point tooltip
        /// </summary>
        public string PointInfoFormat { get; set; }

        /// <summary>
        /// Gets or sots the color of the displayed line
        /// </summary>
        public Brush LineColor
        {
            get { return (Brush)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title for "no data available" cases
        /// </summary>
        public string NoDataTitle
        {
            get { return (string)GetValue(NoDataTitleProperty); }
            set { SetValue(NoDataTitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the kind of displayed benefit
        /// </summary>
        public int BenefitType
        {
            get { return (int)GetValue(BenefitTypeProperty); }
            set { SetValue(BenefitTypeProperty, value); }
        }

        #endregion

        /// <summary>
        /// The getter reports whether stored history exists, while the setter only toggles
        /// visibility; the two are independent, so PointsChanged sets it explicitly after each
        /// rebuild.
        /// </summary>
        public bool HasData
        {
            get
            {
                return _historyData.Any();
            }
            set
            {
                if (value)
                {
                    MainCanvas.Visibility = Visibility.Visible;
                    NoDataGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    MainCanvas.Visibility = Visibility.Collapsed;
                    NoDataGrid.Visibility = Visibility.Visible;
                }
            }
        }


        /// <summary>
        /// Removes every Ellipse from MainCanvas while keeping other children, then adds one dot
        /// per real sample. Passing null keeps the stored history, which lets format and type
        /// changes redraw without new data.
        /// </summary>
        private void RebuildDots(IEnumerable<Tuple<long, DateTime>> data = null)
        {
            var count = MainCanvas.Children.Count;

            for (var i = count - 1; i >= 0; i--)
            {
                if (MainCanvas.Children[i] is Ellipse)
                    MainCanvas.Children.RemoveAt(i);
            }

            if (null != data)
                _historyData = data.ToList();

            if (!_historyData.Any()) return;
            // Index 0 and padding entries get no dot; the loop expects _historyData to hold at
            // least as many items as the polyline has points.
            for (var i = 1; i < HistoryPoints.Points.Count; i++)
            {
                if (_historyData[i].Item2 == DateTime.MinValue) continue;
                var d = new Ellipse
                            {
                                Height = PointRadius * 2,
                                Width = PointRadius * 2,
                                Fill = Brushes.White,
                                StrokeThickness = 0,
                                ToolTip = String.Format(PointInfoFormat, ValueToString(_historyData[i].Item1), _historyData[i].Item2),
                            };

                Canvas.SetLeft(d, HistoryPoints.Points[i].X - PointRadius);
                // Each dot is centred on its polyline point by subtracting PointRadius, with a
                // fixed 110 added to the top.
                Canvas.SetTop(d, 110 + HistoryPoints.Points[i].Y - PointRadius);
                MainCanvas.Children.Add(d);
            }

        }
    }
}
