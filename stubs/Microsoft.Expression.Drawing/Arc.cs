// Replacement for the Blend SDK's Microsoft.Expression.Drawing: the Arc shape the SystemSpeedup views draw
// (clock, disk space and result circles). The arc runs clockwise from StartAngle to EndAngle (degrees, 0 at
// the top) inside the element's box, as a band ArcThickness wide.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]

namespace Microsoft.Expression.Media
{
    public enum UnitType { Pixel, Percent }
}

namespace Microsoft.Expression.Shapes
{
    using Microsoft.Expression.Media;

    public sealed class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty = Register(nameof(StartAngle), 0.0);
        public static readonly DependencyProperty EndAngleProperty = Register(nameof(EndAngle), 90.0);
        public static readonly DependencyProperty ArcThicknessProperty = Register(nameof(ArcThickness), 0.0);
        public static readonly DependencyProperty ArcThicknessUnitProperty = Register(nameof(ArcThicknessUnit), UnitType.Pixel);

        private static DependencyProperty Register(string name, object value) =>
            DependencyProperty.Register(name, value.GetType(), typeof(Arc),
                new FrameworkPropertyMetadata(value, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle { get => (double)GetValue(StartAngleProperty); set => SetValue(StartAngleProperty, value); }
        public double EndAngle { get => (double)GetValue(EndAngleProperty); set => SetValue(EndAngleProperty, value); }
        public double ArcThickness { get => (double)GetValue(ArcThicknessProperty); set => SetValue(ArcThicknessProperty, value); }
        public UnitType ArcThicknessUnit { get => (UnitType)GetValue(ArcThicknessUnitProperty); set => SetValue(ArcThicknessUnitProperty, value); }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // The geometry fills the element's whole width and height without being inset by
                // the stroke, so a thick stroke spills past the box. The Blend SDK's shapes shrink
                // their bounds by the stroke for this.
                double w = double.IsNaN(Width) ? ActualWidth : Width, h = double.IsNaN(Height) ? ActualHeight : Height;
                if (w <= 0 || h <= 0) return Geometry.Empty;
                double rx = w / 2, ry = h / 2;
                double t = ArcThicknessUnit == UnitType.Percent ? ArcThickness * Math.Min(rx, ry) : ArcThickness;
                double sweep = Math.Min(Math.Abs(EndAngle - StartAngle), 359.99);
                Point At(double angle, double sx, double sy) =>
                    new Point(rx + sx * Math.Sin(angle * Math.PI / 180), ry - sy * Math.Cos(angle * Math.PI / 180));
                double end = StartAngle + sweep;
                var figure = new PathFigure { StartPoint = At(StartAngle, rx, ry), IsClosed = t > 0 };
                figure.Segments.Add(new ArcSegment(At(end, rx, ry), new Size(rx, ry), 0, sweep > 180, SweepDirection.Clockwise, true));
                if (t > 0)
                {
                    double ix = Math.Max(rx - t, 0), iy = Math.Max(ry - t, 0);
                    figure.Segments.Add(new LineSegment(At(end, ix, iy), true));
                    figure.Segments.Add(new ArcSegment(At(StartAngle, ix, iy), new Size(ix, iy), 0, sweep > 180, SweepDirection.Counterclockwise, true));
                }
                return new PathGeometry(new[] { figure });
            }
        }
    }
}
