/*
 * Draws a small line chart of dated values and shows their total, or an empty-state panel when
 * there are none. Setting Points scales the values into a polyline, pads short series at the left,
 * and passes the list to RebuildDots. RebuildDots stores the list in _historyData and places a dot
 * with a tooltip on each real point. UpdateValue then sums _historyData and writes the text
 * through the Value property, and HasData switches between the chart canvas and the no-data grid.
 * BenefitType picks the empty-state glyph and how totals and tooltip values are formatted, so
 * changing it redraws the dots and the total from the stored history.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Ellipse = System.Windows.Shapes.Ellipse;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Dalrotia.SystemSpeedup.UI.Views
{
	/// <summary>
	/// Interaction logic for BenefitsChartControl.xaml
	/// </summary>
	public partial class BenefitsChartControl
	{
		/// <summary>
		/// Plot height in canvas units: a Y of ChartHight is the bottom of the chart and 0 is its
		/// top, because canvas Y grows downward.
		/// </summary>
		private const double ChartHight = 50.0;
		private const double PointRadius = 4.0;
		/// <summary>
		/// Number of horizontal slots: the width is split into MaxElements - 1 gaps, and series
		/// shorter than this are padded.
		/// </summary>
		private const int MaxElements = 6;
		private readonly FileSizeConverter _converter = new FileSizeConverter();
		/// <summary>
		/// The series last drawn, padding included. Padding entries carry DateTime.MinValue as
		/// their date, which RebuildDots and UpdateValue use to skip them. Its indices match
		/// HistoryPoints.Points one to one.
		/// </summary>
		private List<Tuple<long, DateTime>> _historyData = new List<Tuple<long, DateTime>>();
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(string),
			typeof(BenefitsChartControl), new PropertyMetadata("", ValueChanged));

		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register("Title", typeof(string),
			typeof(BenefitsChartControl), new PropertyMetadata("", TitleChanged));

		public static readonly DependencyProperty SubtitleProperty =
			DependencyProperty.Register("Subtitle", typeof(string),
			typeof(BenefitsChartControl), new PropertyMetadata("", SubtitleChanged));

		public static readonly DependencyProperty PointsProperty =
			DependencyProperty.Register("Points", typeof(IEnumerable<Tuple<long, DateTime>>),
			typeof(BenefitsChartControl), new PropertyMetadata(new List<Tuple<long, DateTime>>(), PointsChanged));

		public static readonly DependencyProperty PointInfoFormatProperty =
			DependencyProperty.Register("PointInfoFormat", typeof(string), typeof(BenefitsChartControl), new PropertyMetadata("{0}\r\n{1}", PointInfoFormatChanged));

		public static readonly DependencyProperty LineColorProperty =
			DependencyProperty.Register("LineColor", typeof(Brush),
			typeof(BenefitsChartControl), new PropertyMetadata(Brushes.White, LineColorChanged));

		public static readonly DependencyProperty NoDataTitleProperty =
			DependencyProperty.Register("NoDataTitle", typeof(string),
			typeof(BenefitsChartControl), new PropertyMetadata("", NoDataTitleChanged));

		/// <summary>
		/// The default -1 matches no formatting case, so ValueToString returns an empty string
		/// until a type is set.
		/// </summary>
		public static readonly DependencyProperty BenefitTypeProperty =
			DependencyProperty.Register("BenefitType", typeof(int),
			typeof(BenefitsChartControl), new PropertyMetadata(-1, BenefitTypeChanged));

		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.Register("Command", typeof(ICommand), typeof(BenefitsChartControl),
				new PropertyMetadata(null));

		private static void NoDataTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var ctrl = obj as BenefitsChartControl;
			if (args.NewValue != null && ctrl != null)
			{
				ctrl.txtNoDataTitle.Text = args.NewValue.ToString();
			}
		}

		private static void BenefitTypeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var ctrl = obj as BenefitsChartControl;
			if (args.NewValue != null && ctrl != null)
			{
				switch ((int)args.NewValue)
				{
					case 0: //Data
						ctrl.txtNoDataImage.Text = "t";
						ctrl.txtNoDataImage.Margin = new Thickness(0, 0, 20, 20);
						ctrl.txtNoDataImage.FontSize = 110;
						break;
					case 1: //Time
						ctrl.txtNoDataImage.Text = "u";
						ctrl.txtNoDataImage.Margin = new Thickness(0, 0, 25, 20);
						ctrl.txtNoDataImage.FontSize = 110;
						break;
					case 2: //Performance
						ctrl.txtNoDataImage.Text = "s";
						ctrl.txtNoDataImage.Margin = new Thickness(0, 0, 5, 15);
						ctrl.txtNoDataImage.FontSize = 120;
						break;
				}
				// Redraws from the stored history without new data, so tooltip values and the
				// total pick up the new type's formatting.
				ctrl.RebuildDots();
				ctrl.UpdateValue();
			}
		}

		private static void ValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var ctrl = obj as BenefitsChartControl;
			if (args.NewValue != null && ctrl != null)
			{
				ctrl.txtValue.Text = args.NewValue.ToString();
			}
		}

		private static void TitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var ctrl = obj as BenefitsChartControl;
			if (args.NewValue != null && ctrl != null)
			{
				ctrl.txtTitle.Text = args.NewValue.ToString();
			}
		}

		private static void SubtitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var ctrl = obj as BenefitsChartControl;
			if (args.NewValue != null && ctrl != null)
			{
				ctrl.txtSubtitle.Text = args.NewValue.ToString();
			}
		}

		private static void PointsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var ctrl = obj as BenefitsChartControl;
			if (args.NewValue != null && ctrl != null)
			{
				// Copied into a list because padding entries are inserted into it below.
				List<Tuple<long, DateTime>> data = ((IEnumerable<Tuple<long, DateTime>>)args.NewValue).ToList();

				// An empty set clears the line, the dots, the stored history and the total, and
				// shows the empty state.
				if (!data.Any())
				{
					ctrl.HistoryPoints.Points = new PointCollection();
					ctrl.RebuildDots(data);
					ctrl.UpdateValue();
					ctrl.HasData = false;
					return;
				}

				long minPoints = data.Min(item => item.Item1);
				long maxPoints = data.Max(item => item.Item1);

				// When every value is equal, the minimum is halved so the line does not lie flat
				// at the bottom. For example, six values of 100 give min 50 and max 100, so Y = 50
				// - (100-50)*50/(100-50) = 0, the top.
				if (data.All(item => data[0].Item1 == item.Item1))
				{
					minPoints = minPoints / 2;
				}

				double ratio = 1;

				// Short series get a baseline of 0 and up to two zero-valued padding entries at
				// the front, so the line starts at the bottom-left corner. The check runs twice
				// because each pass adds one entry.
				if (data.Count < MaxElements)
				{
					minPoints = 0;
					data.Insert(0, new Tuple<long, DateTime>(minPoints, DateTime.MinValue));
				}

				if (data.Count < MaxElements)
				{
					data.Insert(0, new Tuple<long, DateTime>(minPoints, DateTime.MinValue));

				}

				// Gap between slots, keeping one point radius free at the right. The last slot
				// sits at 5 * xPoint.
				double xPoint = (ctrl.MainCanvas.Width - 2 * PointRadius) / (MaxElements - 1);
				PointCollection points = new PointCollection();
				double xPosition = 0.0;

				foreach (Tuple<long, DateTime> item in data)
				{
					// The first padding point is drawn at x = 0, then X jumps over the empty slots
					// so the real points end in the rightmost slot. For example, three values
					// become five entries: padding at 0 and 2*xPoint, values at 3, 4 and 5 times
					// xPoint.
					if (!points.Any() && data[0].Item2 == DateTime.MinValue)
					{
						points.Add(new Point(xPosition, ChartHight));
						xPosition += xPoint * (MaxElements - data.Count);
					}
					else if (item.Item2 == DateTime.MinValue)
					{
						points.Add(new Point(xPosition, ChartHight));
					}
					else
					{
						// Maps min..max linearly onto ChartHight..0, so bigger values are drawn
						// higher. For example, min 0, max 200 and value 100 give Y 25. When max
						// equals min, the point lies on the baseline.
						double yPosition = maxPoints == minPoints ? ChartHight : ChartHight - (item.Item1 - minPoints) * ChartHight / (maxPoints - minPoints);
						points.Add(new Point(xPosition, yPosition * ratio));
					}

					xPosition += xPoint;
				}

				ctrl.HistoryPoints.Points = points;

				// This must follow setting HistoryPoints.Points, because RebuildDots reads the new
				// positions. It must also precede UpdateValue, which sums the history RebuildDots
				// stores.
				ctrl.RebuildDots(data);

				ctrl.UpdateValue();

				ctrl.HasData = true;
			}
		}

		private void UpdateValue()
		{
			// Padding entries are left out of the total.
			long totalValue = _historyData != null ? _historyData.Sum(item => item.Item2 == DateTime.MinValue ? 0 : item.Item1) : 0;
			Value = ValueToString(totalValue);
		}

		/// <summary>
		/// Formats a total or a single point for the current BenefitType. Type 0 goes through the
		/// file size converter, 1 through the localized time format and 2 as the plain number; any
		/// other type gives an empty string.
		/// </summary>
		private string ValueToString(long value)
		{
			switch (BenefitType)
			{
				case 0: //Data
					return _converter.Convert(value, null, null, CultureInfo.InvariantCulture).ToString();
				case 1: //Time
					return string.Format(Localization.BenefitsTimeFormat, value);
				case 2:
					return value + "";
				default:
					return "";
			}
		}

		public string PointInfoFormat { get; set; }

		private static void PointInfoFormatChanged(DependencyObject obj,
			DependencyPropertyChangedEventArgs args)
		{
			var ctrl = obj as BenefitsChartControl;
			if (args.NewValue != null && ctrl != null)
			{
				ctrl.PointInfoFormat = args.NewValue.ToString();
				ctrl.RebuildDots();
			}
		}

		public Brush LineColor
		{
			get { return (Brush)GetValue(LineColorProperty); }
			set { SetValue(LineColorProperty, value); }
		}

		private static void LineColorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var ctrl = obj as BenefitsChartControl;
			if (args.NewValue != null && ctrl != null)
			{
				ctrl.HistoryPoints.Stroke = (Brush)args.NewValue;
			}
		}

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public string Value
		{
			get { return (string)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public string Subtitle
		{
			get { return (string)GetValue(SubtitleProperty); }
			set { SetValue(SubtitleProperty, value); }
		}

		public IEnumerable<Tuple<long, DateTime>> Points
		{
			get { return (IEnumerable<Tuple<long, DateTime>>)GetValue(PointsProperty); }
			set { SetValue(PointsProperty, value); }
		}

		public string NoDataTitle
		{
			get { return (string)GetValue(NoDataTitleProperty); }
			set { SetValue(NoDataTitleProperty, value); }
		}

		public int BenefitType
		{
			get { return (int)GetValue(BenefitTypeProperty); }
			set { SetValue(BenefitTypeProperty, value); }
		}

		public bool HasData
		{
			// Reports whether any history is stored. Setting it only toggles which of the canvas
			// and the no-data grid is visible and stores nothing.
			get { return _historyData.Any(); }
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

		public BenefitsChartControl()
		{
			PointInfoFormat = "";
			InitializeComponent();

			// Starts in the empty state until Points receives data.
			HasData = false;
		}

		/// <summary>
		/// Dots are rebuilt from scratch: every Ellipse child is removed first so repeated calls do
		/// not stack dots. Called without data, it reuses the stored history.
		/// </summary>
		private void RebuildDots(IEnumerable<Tuple<long, DateTime>> data = null)
		{

			for (int i = MainCanvas.Children.Count - 1; i >= 0; i--)
			{
				if (MainCanvas.Children[i] is Ellipse)
				{
					MainCanvas.Children.RemoveAt(i);
				}
			}

			if (data != null)
			{
				_historyData = data.ToList();
			}

			if (!_historyData.Any())
			{
				return;
			}
			// Starts at 1, so the first point never gets a dot. Padding entries are skipped as
			// well.
			for (int i = 1; i < HistoryPoints.Points.Count; i++)
			{
				if (_historyData[i].Item2 == DateTime.MinValue)
				{
					continue;
				}
				var dot = new Ellipse
				{
					Height = 2 * PointRadius,
					Width = 2 * PointRadius,
					Fill = Brushes.White,
					StrokeThickness = 0.0,
					ToolTip = CreateToolTip(_historyData[i].Item1, _historyData[i].Item2)
				};

				ToolTipService.SetPlacement(dot, System.Windows.Controls.Primitives.PlacementMode.Mouse);

				Canvas.SetLeft(dot, HistoryPoints.Points[i].X - PointRadius);
				// Subtracting the radius centres the dot on the line point; the top also adds a
				// fixed 110.
				Canvas.SetTop(dot, 110 + HistoryPoints.Points[i].Y - PointRadius);
				MainCanvas.Children.Add(dot);
			}
		}

		public ToolTip CreateToolTip(long value, DateTime dateTime)
		{
			// Points from today show the localized word for today instead of a date.
			string date = dateTime.Date != DateTime.Today ? dateTime.ToString(Localization.DayMonthDateFormatString, CultureInfo.InvariantCulture) : Localization.Today;
			StackPanel sp = new StackPanel();

			sp.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

			TextBlock firstLine = new TextBlock();

			firstLine.Text = date;
			// FindResource throws if the style key cannot be resolved from this control.
			firstLine.Style = (Style)FindResource("BootOptimizerGraphToolTipTextStyle");

			sp.Children.Add(firstLine);

			TextBlock secondLine = new TextBlock();

			secondLine.Text = ValueToString(value);
			secondLine.Style = (Style)FindResource("BootOptimizerGraphToolTipTextBoldBlueStyle");

			sp.Children.Add(secondLine);

			return new ToolTip() { Content = sp, Style = (Style)FindResource("NoArrowToolTipStyle"), Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse };
		}
	}
}
