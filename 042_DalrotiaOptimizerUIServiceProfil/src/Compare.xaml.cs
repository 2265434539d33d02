/*
 * Defines a window that keeps a snapshot of service states keyed by name, a profile manager, a
 * permanence flag and a title, and starts a one-second timer while it is being built. Two one-way
 * WPF value converters turn a service's run status or startup type into a solid brush for data
 * binding. Each converter casts the bound value, maps it through a switch to a color, and throws
 * if asked to convert back.
 */
extern alias speedup;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.ServiceProcess;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using speedup::Dalrotia.SystemSpeedup.Core.Host.Library.WinServices; // the Optimizer's ProfileManager is not in the first commit: its SystemSpeedup twin (117) is used
using System.Windows.Controls.Primitives;
using Dalrotia.Optimizer.Common.Tools;
using System.Threading;

namespace Dalrotia.Optimizer.UI.ServiceProfiler
{
    /// <summary>
    /// Interaction logic for Compare.xaml
    /// </summary>
    public partial class Compare : Window
    {
        Dictionary<string, IServiceBase> orgState;
        ProfileManager profiles;
        bool permanent;
        /// <summary>
        /// The caller supplies the state dictionary and the profile manager, and the window stores
        /// references to both. InitializeComponent runs first so the XAML-defined elements exist
        /// before the title and timer are set.
        /// </summary>
        public Compare(Dictionary<string, IServiceBase> orgState,ProfileManager profiles,bool permanent,string title)
        {
            this.InitializeComponent();
            this.Title = title;
            this.orgState = orgState;
            this.profiles = profiles;
            this.permanent = permanent;
            // The interval is in milliseconds, so the timer fires about once a second. The field
            // initializer for update runs before this constructor body, so the timer is never null
            // here.
            this.update.Interval = 1000;
            this.update.Tick += new EventHandler(update_Tick);
            this.update.Start();
        }

        /// <summary>
        /// A WinForms timer raises Tick on the thread that created it, through that thread's
        /// message loop. Tick handlers therefore run on the window's UI thread.
        /// </summary>
        System.Windows.Forms.Timer update = new System.Windows.Forms.Timer();

        void update_Tick(object sender, EventArgs e)
        {
        }
    }

    [ValueConversion(typeof(ServiceControllerStatus), typeof(SolidColorBrush))]
    public class StatusColorConverter : IValueConverter
    {
        /// <summary>
        /// Running maps to green and Stopped to gray. Every pending or paused state maps to light
        /// gray, and so does any value outside the named cases: an integer 8 cast to the enum
        /// matches no case and reaches the fallback return. The catch branch returns light blue.
        /// </summary>
        private static SolidColorBrush StatusToColor(ServiceControllerStatus state)
        {
            try
            {
                switch (state)
                {
                    case ServiceControllerStatus.ContinuePending: return new SolidColorBrush(Colors.LightGray);
                    case ServiceControllerStatus.Paused: return new SolidColorBrush(Colors.LightGray);
                    case ServiceControllerStatus.PausePending: return new SolidColorBrush(Colors.LightGray);
                    case ServiceControllerStatus.Running: return new SolidColorBrush(Colors.Green);
                    case ServiceControllerStatus.StartPending: return new SolidColorBrush(Colors.LightGray);
                    case ServiceControllerStatus.Stopped: return new SolidColorBrush(Colors.Gray);
                    case ServiceControllerStatus.StopPending: return new SolidColorBrush(Colors.LightGray);
                }

                return new SolidColorBrush(Colors.LightGray);
            }
            catch (Exception e)
            {
                DbgOut.WriteLine(e.Message);
                return new SolidColorBrush(Colors.LightBlue);
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            // A null or non-status value throws from this cast before StatusToColor's try block is
            // reached.
            return StatusToColor((ServiceControllerStatus)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(ServiceStartupType), typeof(SolidColorBrush))]
    public class StartTypeColorConverter : IValueConverter
    {
        /// <summary>
        /// Auto maps to green, Delayed to blue, Manual to red and Disabled to gray. Boot, System
        /// and Error map to light gray, and unnamed values map to black. The catch branch returns
        /// red, the same color as Manual.
        /// </summary>
        private static SolidColorBrush StartupTypeToColor(ServiceStartupType startup)
        {
            try
            {
                switch (startup)
                {
                    case ServiceStartupType.Auto: return new SolidColorBrush(Colors.Green);
                    case ServiceStartupType.Boot: return new SolidColorBrush(Colors.LightGray);
                    case ServiceStartupType.Delayed: return new SolidColorBrush(Colors.Blue);
                    case ServiceStartupType.Disabled: return new SolidColorBrush(Colors.Gray);
                    case ServiceStartupType.Error: return new SolidColorBrush(Colors.LightGray);
                    case ServiceStartupType.Manual: return new SolidColorBrush(Colors.Red);
                    case ServiceStartupType.System: return new SolidColorBrush(Colors.LightGray);
                    default: return new SolidColorBrush(Colors.Black);
                }
            }
            catch(Exception e)
            {
                DbgOut.WriteLine(e.Message);
                return new SolidColorBrush(Colors.Red);
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            // As in the status converter, a bad or null bound value throws here, outside the try
            // block.
            return StartupTypeToColor((ServiceStartupType)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
