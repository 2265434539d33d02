// The boot optimizer's progress messages and the progress view model that the start and modes pages send to and
// create, declared nowhere in SystemSpeedup; written from their callers (Optimizer 039/044 hold the older shape).
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public enum BootOptimizerProgressShowMessageMode { Simple, Continue }

    public class BootOptimizerProgressShowMessage
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public float? Progress { get; set; }
        public BootOptimizerProgressShowMessageMode Mode { get; set; }
        public bool ShowCancel { get; set; }
        public bool CanBeCancelled { get; set; }
    }

    public class BootOptimizerProgressUpdateMessage
    {
        public float Progress { get; set; }
        public bool Smooth { get; set; }
    }

    public class BootOptimizerProgressUpdateExMessage
    {
        public string Description { get; set; }
        public bool WaitingAnimation { get; set; }
        public float Progress { get; set; }
    }

    public class BootOptimizerProgressStopMessage
    {
        public bool Cancelled { get; set; }
    }

    public class BootOptimizerResultsUpdateFoundMessage { }

    public class BootOptimizerResultsResetFilterMessage { }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>The progress of a boot analysis or optimization, as the pages' messages report it.</summary>
    public class BootOptimizerProgressViewModel : ViewModel2
    {
        public string ProgressText { get; private set; }
        public string OptimizationDescriptionText { get; private set; }
        public float Progress { get; private set; }
        public bool ShowStopButton { get; private set; }
        public bool CanBeCancelled { get; private set; }
        public bool WaitingAnimation { get; private set; }

        public BootOptimizerProgressViewModel()
        {
            Messenger.Default.Register<BootOptimizerProgressShowMessage>(this, msg =>
            {
                ProgressText = msg.Title;
                if (msg.Description != null) OptimizationDescriptionText = msg.Description;
                if (msg.Progress != null) Progress = msg.Progress.Value;
                ShowStopButton = msg.ShowCancel;
                CanBeCancelled = msg.CanBeCancelled;
                Update();
            });
            Messenger.Default.Register<BootOptimizerProgressUpdateMessage>(this, msg => { Progress = msg.Progress; Update("Progress"); });
            Messenger.Default.Register<BootOptimizerProgressUpdateExMessage>(this, msg =>
            {
                OptimizationDescriptionText = msg.Description;
                WaitingAnimation = msg.WaitingAnimation;
                Progress = msg.Progress;
                Update();
            });
            // A finished run shows 100; a cancelled one keeps its value. Neither can be cancelled any more.
            Messenger.Default.Register<BootOptimizerProgressStopMessage>(this, msg =>
            {
                CanBeCancelled = false;
                if (!msg.Cancelled) Progress = 100;
                Update();
            });
        }
    }

    public static class BootOptimizerMessageBoxExtensions
    {
        /// <summary>The box with a caption: the app's box shows its own title, so the caption is not shown.</summary>
        public static bool? Show(this IMessageBox messageBox, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) =>
            messageBox.Show(messageBoxText, button, icon, false);
    }
}

namespace BezierCurve
{
    /// <summary>The smooth boot-history curve: a polyline sampled from the Catmull-Rom spline through the points
    /// (039 holds the Optimizer's copy, whose assembly clashes with this one's Log and messages).</summary>
    public static class Bezier
    {
        public static System.Windows.Media.PointCollection GetBezier(System.Windows.Media.PointCollection points)
        {
            if (points.Count < 3) return points;
            const int steps = 100;
            var result = new System.Windows.Media.PointCollection();
            for (var i = 0; i < points.Count - 1; i++)
            {
                var p0 = points[i == 0 ? 0 : i - 1];
                var p1 = points[i];
                var p2 = points[i + 1];
                var p3 = points[i + 2 < points.Count ? i + 2 : i + 1];
                for (var s = 0; s < steps || (s == steps && i == points.Count - 2); s++)
                {
                    double t = (double)s / steps, t2 = t * t, t3 = t2 * t;
                    result.Add(new System.Windows.Point(
                        0.5 * (2 * p1.X + (p2.X - p0.X) * t + (2 * p0.X - 5 * p1.X + 4 * p2.X - p3.X) * t2 + (3 * p1.X - p0.X - 3 * p2.X + p3.X) * t3),
                        0.5 * (2 * p1.Y + (p2.Y - p0.Y) * t + (2 * p0.Y - 5 * p1.Y + 4 * p2.Y - p3.Y) * t2 + (3 * p1.Y - p0.Y - 3 * p2.Y + p3.Y) * t3)));
                }
            }
            return result;
        }
    }
}
