/*
 * Draws eleven white tick marks, one every 30 degrees except at the top, and adds each Line to
 * gridMain and to _ticks while the control is being constructed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.BootOptimizer.User_Controls
{
	public partial class ClockControl : UserControl
	{
		private readonly Point clockCenter = new Point(89, 90);
		private List<Line> _ticks = new List<Line>();

		public ClockControl()
		{
			InitializeComponent();
			DrawClockTicks();
		}

		private void DrawClockTicks()
		{
			var ticksColor = (SolidColorBrush)new BrushConverter().ConvertFrom("#ffffff");

			const Int32 longTickElementSize = 81;
			const Int32 shortTickElementSize = 73;
			const Int32 largeTickElementSize = 68;

			// i = 6 (angle π, straight up because Y grows downward) is skipped. i = 12 gives angle
			// 2π, so that tick starts at (89, 171) and points straight down.
			for (var i = 7; i <= 17; i++)
			{
				var angle = Math.PI * i / 6;
				var tick = new Line
				{
					X1 = clockCenter.X + longTickElementSize * Math.Sin(angle),
					Y1 = clockCenter.Y + longTickElementSize * Math.Cos(angle),
				};

				// i = 9, 12 and 15 (left, bottom and right) end at radius 68 instead of 73, so
				// those ticks are 13 units long instead of 8.
				if (i % 3 != 0)
				{
					tick.X2 = clockCenter.X + shortTickElementSize * Math.Sin(angle);
					tick.Y2 = clockCenter.Y + shortTickElementSize * Math.Cos(angle);
				}
				else
				{
					tick.X2 = clockCenter.X + largeTickElementSize * Math.Sin(angle);
					tick.Y2 = clockCenter.Y + largeTickElementSize * Math.Cos(angle);
				}

				tick.Stroke = ticksColor;
				tick.StrokeThickness = 1.5;

				gridMain.Children.Add(tick);
				_ticks.Add(tick);
			}
		}
	}
}
