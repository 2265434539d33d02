// The MiniGui window's helpers (first commit lacks them): its slide animations, the arrow of its
// border, the tray icon's place in WPF units, the download pie of a service tile and the window lookup of a process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Dalrotia.OE.MiniGui
{
    /// <summary>Runs a storyboard from the owner's resources; with no such storyboard it completes at once.</summary>
    public class AnimationHelper
    {
        private readonly FrameworkElement owner;
        private readonly string storyboardKey;
        private Storyboard running;
        private FrameworkElement target;

        public AnimationHelper(FrameworkElement owner, string storyboardKey)
        {
            this.owner = owner;
            this.storyboardKey = storyboardKey;
        }

        public event EventHandler StoryBoardCompleted;

        public void Begin(FrameworkElement target)
        {
            var storyboard = this.owner.TryFindResource(this.storyboardKey) as Storyboard;
            if (storyboard == null)
            {
                this.StoryBoardCompleted?.Invoke(this, EventArgs.Empty);
                return;
            }

            this.running = storyboard.Clone();
            this.target = target;
            this.running.Completed += (sender, args) =>
            {
                this.running = null;
                this.StoryBoardCompleted?.Invoke(this, EventArgs.Empty);
            };
            this.running.Begin(target, true);
        }

        public bool IsInProgress() => this.running != null;

        public void Stop()
        {
            this.running?.Stop(this.target);
            this.running = null;
        }
    }

    /// <summary>Shows, hides and moves the arrow at the bottom of the MiniGui border.</summary>
    public class MiniGuiArrowHelper
    {
        private readonly MiniGuiBorder border;

        public MiniGuiArrowHelper(MiniGuiBorder border)
        {
            this.border = border;
        }

        public bool IsVisible => this.border.ArrowPositionX != ShapeCalculator.HideArrow;

        public int Height => this.border.ArrowHeight;

        public void Hide() => this.border.ArrowPositionX = ShapeCalculator.HideArrow;

        public void Show() => this.MoveToDefaultPosition();

        public void MoveToPositionX(int positionX) => this.border.ArrowPositionX = positionX;

        public void MoveToDefaultPosition() => this.border.ArrowPositionX = ShapeCalculator.ArrowDefaultPosition;
    }

    /// <summary>A pie wedge from twelve o'clock, clockwise over WedgeAngle degrees (the download progress of a tile).</summary>
    public class PiePiece : Shape
    {
        public static readonly DependencyProperty WedgeAngleProperty = DependencyProperty.Register(
            "WedgeAngle", typeof(double), typeof(PiePiece), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double WedgeAngle
        {
            get { return (double)this.GetValue(WedgeAngleProperty); }
            set { this.SetValue(WedgeAngleProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var radius = Math.Min(this.Width, this.Height) / 2;
                if (double.IsNaN(radius) || radius <= 0)
                {
                    return Geometry.Empty;
                }

                var centre = new Point(radius, radius);
                var angle = Math.Min(this.WedgeAngle, 359.99) * Math.PI / 180;
                var end = new Point(radius + (radius * Math.Sin(angle)), radius - (radius * Math.Cos(angle)));
                var figure = new PathFigure { StartPoint = centre, IsClosed = true };
                figure.Segments.Add(new LineSegment(new Point(radius, 0), true));
                figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, this.WedgeAngle > 180, SweepDirection.Clockwise, true));
                return new PathGeometry(new[] { figure });
            }
        }
    }

    public static class PointExtensions
    {
        /// <summary>A screen point in device pixels as WPF device-independent units (96 per inch).</summary>
        public static Point ToWpfCoordinates(this Point devicePoint)
        {
            using (var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                return new Point(devicePoint.X * 96 / graphics.DpiX, devicePoint.Y * 96 / graphics.DpiY);
            }
        }
    }

    public static class ProcessUtilities
    {
        private delegate bool EnumThreadWindowsProc(IntPtr windowHandle, IntPtr parameter);

        /// <summary>The top-level windows of the process's threads.</summary>
        public static List<IntPtr> GetProcessWindowHandles(Process process)
        {
            var handles = new List<IntPtr>();
            foreach (ProcessThread thread in process.Threads)
            {
                EnumThreadWindows(thread.Id, (handle, parameter) =>
                {
                    handles.Add(handle);
                    return true;
                }, IntPtr.Zero);
            }

            return handles;
        }

        [DllImport("user32.dll")]
        private static extern bool EnumThreadWindows(int threadId, EnumThreadWindowsProc callback, IntPtr parameter);
    }
}
