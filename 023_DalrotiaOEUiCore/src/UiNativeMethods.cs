// Where the taskbar is, for placing the tray's windows next to the notification area
// (first commit lacks it). A plain stand-in for the shell's taskbar query: it reads the screens' working areas.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Dalrotia.OE.UiCore
{
    public static class UiNativeMethods
    {
        public class TaskBar
        {
            /// <summary>The shell's edge numbering (left, top, right, bottom).</summary>
            public enum TaskBarEdge
            {
                Left,
                Top,
                Right,
                Bottom
            }

            public static TaskBar Object { get; } = new TaskBar();

            /// <summary>A point on the taskbar: the middle of the strip its screen's working area leaves out.</summary>
            public Point GetTaskBarLocation()
            {
                var screen = TaskBarScreen();
                var bounds = screen.Bounds;
                var area = screen.WorkingArea;
                switch (GetTaskBarEdge(screen))
                {
                    case TaskBarEdge.Left: return new Point((bounds.Left + area.Left) / 2, bounds.Top + bounds.Height / 2);
                    case TaskBarEdge.Top: return new Point(bounds.Left + bounds.Width / 2, (bounds.Top + area.Top) / 2);
                    case TaskBarEdge.Right: return new Point((area.Right + bounds.Right) / 2, bounds.Top + bounds.Height / 2);
                    default: return new Point(bounds.Left + bounds.Width / 2, (area.Bottom + bounds.Bottom) / 2);
                }
            }

            /// <summary>An auto-hiding taskbar leaves every screen's working area whole.</summary>
            public static bool IsAutoHideEnabled()
            {
                return Screen.AllScreens.All(s => s.Bounds == s.WorkingArea);
            }

            public TaskBarEdge GetTaskBarEdge()
            {
                return GetTaskBarEdge(TaskBarScreen());
            }

            /// <summary>The side where the working area leaves the widest strip of the screen; bottom when none.</summary>
            private static TaskBarEdge GetTaskBarEdge(Screen screen)
            {
                var bounds = screen.Bounds;
                var area = screen.WorkingArea;
                var strips = new[] { area.Left - bounds.Left, area.Top - bounds.Top, bounds.Right - area.Right, bounds.Bottom - area.Bottom };
                var widest = strips.Max();
                return widest <= 0 ? TaskBarEdge.Bottom : (TaskBarEdge)System.Array.IndexOf(strips, widest);
            }

            private static Screen TaskBarScreen()
            {
                return Screen.AllScreens.FirstOrDefault(s => s.Bounds != s.WorkingArea) ?? Screen.PrimaryScreen;
            }
        }

        public static class Monitor
        {
            public static bool CheckIfPointsAreOnDifferentMonitors(Point first, Point second)
            {
                return Screen.FromPoint(first).DeviceName != Screen.FromPoint(second).DeviceName;
            }
        }
    }
}

namespace Dalrotia.OE.UiCore
{
    public static class Conversion
    {
        /// <summary>A screen rectangle in pixels as a WPF rectangle in device-independent units (1/96 inch).</summary>
        public static System.Windows.Rect ToWpfRect(Rectangle rectangle)
        {
            using (var graphics = Graphics.FromHwnd(System.IntPtr.Zero))
            {
                double scaleX = graphics.DpiX / 96.0, scaleY = graphics.DpiY / 96.0;
                return new System.Windows.Rect(rectangle.X / scaleX, rectangle.Y / scaleY, rectangle.Width / scaleX, rectangle.Height / scaleY);
            }
        }
    }
}
