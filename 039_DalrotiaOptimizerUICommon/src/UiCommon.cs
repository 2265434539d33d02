// The UI.Common types the views, view models and settings rows use, declared nowhere in the first commit
// (SystemSpeedup's 132 holds its own copies under its namespace).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>A view whose data context the container sets (UnityResolutionExtensions.SetDataContext).</summary>
    public interface IHasDataContext
    {
        object DataContext { get; set; }
    }

    public interface IExecuteWithObject
    {
        void ExecuteWithObject(object parameter);

        void MarkForDeletion();
    }

    public delegate void ListItemCheckedHandler(ListItem item);

    public enum SortDirection { Ascending, Descending }

    public enum SettingsParameterStyle
    {
        Checkbox, Combobox, CheckBoxEdit, Headline, Expander, Selector, DriveList, Button, Edit, StringList, CheckBoxInput, PageDescription
    }

    /// <summary>Which screen sent the user to the upgrade page.</summary>
    public enum ShowUpgradeNowMessageOrigin
    {
        None, Unknown, BootOptimizer, CleanerAutorepeat, CleanerCleanAndIgnoreListSelection, Features, HyperBoost, MissingDiskOptimizerFeature,
        OcfResultsCategory, OnWatch, PowerModesView, ScannerResults, Settings_General_SilentMode, ToolsBoardCleaner
    }

    public enum ShowFeatureDescriptionMessageOrigin { None }

    public enum BootOptimizerProgressShowMessageMode { Prepare, Execute, OptimizeProgress = Execute }

    /// <summary>The page a second start asks the running instance to show (sent as the message's wParam).</summary>
    public enum AppStartPage
    {
        None = 0, AppStartPage_None = None, MainPage, Options, PrivacyCleanup, SCAN, STARTUP_GUARD, ServicesTab
    }

    /// <summary>
    /// The message bus between view models: Send delivers a message to every live recipient registered for its
    /// type. Recipients are held weakly (WeakAction), so a registration does not keep them alive.
    /// </summary>
    public class Messenger
    {
        public static Messenger Default { get; } = new Messenger();

        private readonly Dictionary<Type, List<WeakAction>> _recipients = new Dictionary<Type, List<WeakAction>>();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (_recipients)
            {
                if (!_recipients.TryGetValue(typeof(TMessage), out var list))
                    _recipients[typeof(TMessage)] = list = new List<WeakAction>();
                list.Add(new WeakAction<TMessage>(recipient, action));
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            List<WeakAction> targets;
            lock (_recipients)
            {
                if (!_recipients.TryGetValue(typeof(TMessage), out var list)) return;
                list.RemoveAll(r => !r.IsAlive);
                targets = list.ToList();
            }
            foreach (IExecuteWithObject target in targets)
                target.ExecuteWithObject(message);
        }
    }
}

// Namespaces the files import; their types were never part of the first commit.
namespace Dalrotia.Optimizer.Infrastructure.Common.Extensions { }
namespace Dalrotia.Optimizer.UI.Resources.Xaml { }

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>A window the container hands out by name (main window, popups, dialogs).</summary>
    public interface IShow
    {
        void Show();
        void Hide();
        bool? ShowDialog();
        void Close();
        double Top { get; set; }
        double Left { get; set; }
    }

    /// <summary>The running application, as the view models may stop it.</summary>
    public interface IApplication
    {
        void Shutdown();
    }

    /// <summary>The app's message box (045's MessageBoxService): true for OK/Yes, false for No/Cancel.</summary>
    public interface IMessageBox
    {
        bool? Show(string messageBoxText, MessageBoxButton button);

        bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon);

        bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon, bool useSeparateWindow);

        bool? Show(object owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, object customContent = null, bool useSeparateWindow = false);

        /// <summary>Buttons with the given titles; the answer is the index of the one pressed (-1 when closed).</summary>
        int Show(string messageBoxText, string[] buttonTitles, MessageBoxImage icon, uint highlightedInfo = 0);
    }
}

namespace BezierCurve
{
    /// <summary>Natural cubic splines through the points, parametrised by the distance along them.</summary>
    public static class CubicSpline
    {
        public static void FitGeometric(double[] x, double[] y, int nOutputPoints, out double[] xs, out double[] ys)
        {
            var n = x.Length;
            var t = new double[n];
            for (var i = 1; i < n; i++) t[i] = t[i - 1] + Math.Sqrt((x[i] - x[i - 1]) * (x[i] - x[i - 1]) + (y[i] - y[i - 1]) * (y[i] - y[i - 1]));
            var tOut = new double[nOutputPoints];
            for (var i = 0; i < nOutputPoints; i++) tOut[i] = nOutputPoints > 1 ? t[n - 1] * i / (nOutputPoints - 1) : 0;
            xs = Eval(t, x, tOut);
            ys = Eval(t, y, tOut);
        }

        private static double[] Eval(double[] t, double[] v, double[] tOut)
        {
            var n = t.Length;
            var m = new double[n]; // second derivatives, zero at both ends
            var c = new double[n];
            var d = new double[n];
            for (var i = 1; i < n - 1; i++)
            {
                var h0 = t[i] - t[i - 1];
                var h1 = t[i + 1] - t[i];
                var b = 2 * (h0 + h1) - (h0 * c[i - 1]);
                var r = 6 * ((v[i + 1] - v[i]) / h1 - (v[i] - v[i - 1]) / h0) - h0 * d[i - 1];
                c[i] = h1 / b;
                d[i] = r / b;
            }
            for (var i = n - 2; i > 0; i--) m[i] = d[i] - c[i] * m[i + 1];
            var result = new double[tOut.Length];
            var k = 0;
            for (var j = 0; j < tOut.Length; j++)
            {
                while (k < n - 2 && tOut[j] > t[k + 1]) k++;
                var h = t[k + 1] - t[k];
                var a = (t[k + 1] - tOut[j]) / h;
                var bb = (tOut[j] - t[k]) / h;
                result[j] = a * v[k] + bb * v[k + 1] + ((a * a * a - a) * m[k] + (bb * bb * bb - bb) * m[k + 1]) * h * h / 6;
            }
            return result;
        }
    }
}

namespace Dalrotia.Optimizer.UI.Common
{
    // The app's own message-box choices (the WPF values where WPF has them).
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4, OKWithDoNotShowAgain = 10, OkCancelDoNotShow = 11 }

    public enum MessageBoxImage { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7, DoNotShowAgain = 11, OKDoNotShowAgain = DoNotShowAgain }

    public enum MessageBoxOptions { None = 0 }
}

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>The system message box with the app's own choices.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) =>
            (MessageBoxResult)System.Windows.MessageBox.Show(messageBoxText, caption, (System.Windows.MessageBoxButton)button, (System.Windows.MessageBoxImage)icon);
    }
}

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>A window that can be given an owner window.</summary>
    public interface IHasOwner
    {
        void SetOwner(object owner);
    }

    /// <summary>A window whose content area can be set.</summary>
    public interface IHasContent
    {
        object Content { get; set; }
    }

    /// <summary>The main window's "new feature" overlay, which the promotions close.</summary>
    public interface INewFeatureOverlay
    {
        void ShowNewFeature(string viewName);
        void HideNewFeature();
    }

    public delegate void AdsAdClickedEventHandler(object sender, string url);

    /// <summary>The main window's ads area (a web page the app shows while it is free).</summary>
    public interface IAdsManager
    {
        void CreateAdsArea();
        void RemoveAdsArea();
        void ShowAds(string path);
        void HideAds();
        event AdsAdClickedEventHandler AdClicked;
    }

    /// <summary>A window message the main window received (its hook hands it to the application).</summary>
    public class WindowMessageEventArgs : EventArgs
    {
        public WindowMessageEventArgs(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Hwnd = hwnd;
            Msg = msg;
            WParam = wParam;
            LParam = lParam;
        }

        public IntPtr Hwnd { get; }
        public int Msg { get; }
        public IntPtr WParam { get; }
        public IntPtr LParam { get; }
    }
}

namespace Dalrotia.Optimizer.UI.Common
{
    using System.Runtime.InteropServices;

    /// <summary>A promotion the main window shows only when it applies.</summary>
    public interface ICanShow
    {
        bool CanShow();
    }

    /// <summary>The main window's regions other parts put content into.</summary>
    public enum Regions { CenterControl, ButtonBar }

    /// <summary>Brings windows to the front through user32.</summary>
    public static class WinApi32Window
    {
        [DllImport("user32.dll")] private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")] private static extern bool SetWindowPos(IntPtr hWnd, IntPtr after, int x, int y, int cx, int cy, uint flags);

        /// <summary>Restores the window if minimised and makes it the foreground window.</summary>
        public static void ActivateMainWindow(IntPtr hwnd)
        {
            ShowWindow(hwnd, 9); // SW_RESTORE
            SetForegroundWindow(hwnd);
        }

        /// <summary>Puts the window above all others without moving, sizing or activating it.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref Rect rect);

        public static void ShowWindowTopMost(IntPtr hwnd) => SetWindowPos(hwnd, new IntPtr(-1), 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0010 | 0x0040);
    }
}

namespace Dalrotia.Optimizer.UI.Common
{
    public static class Win32Api
    {
        public const int WM_USER = 0x0400;
    }

    public static class AppStartPageExtensions
    {
        /// <summary>The start page a command-line argument names ("-Options", "/SCAN", ...); None when it names none.</summary>
        public static AppStartPage ParamToAppStartPage(this string param) =>
            Enum.TryParse((param ?? string.Empty).TrimStart('-', '/'), true, out AppStartPage page) ? page : AppStartPage.None;
    }
}
