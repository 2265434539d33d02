/*
 * Shows a window built from a map of original service states, a ProfileManager and a permanent
 * flag, and supplies two one-way WPF value converters that colour service data. The constructor
 * stores its arguments and starts a one-second Windows Forms timer bound to update_Tick.
 * StatusColorConverter maps a ServiceControllerStatus and StartTypeColorConverter maps a
 * ServiceStartupType to a new SolidColorBrush on each call. Each converter has a catch that logs
 * through DbgOut and returns a fallback colour, and converting back throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Host.Library.WinServices;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.UI.ServiceProfiler
{

    /// <summary>
    /// Interaction logic for Compare.xaml
    /// </summary>
    public partial class Compare : Window
    {
        // Contains the orginal service state
        Dictionary<string, IServiceBase> orgState;
        // used to get the services!
        ProfileManager profiles;
        bool permanent;

        /// <summary>
        /// A Windows Forms timer raises Tick through the message loop of the thread that created
        /// it, here the window's UI thread.
        /// </summary>
        System.Windows.Forms.Timer update = new System.Windows.Forms.Timer();

        /// <summary>
        /// The dictionary and ProfileManager are kept as references, not copied, so later changes
        /// by the caller show up here.
        /// </summary>
        public Compare(Dictionary<string, IServiceBase> orgState, ProfileManager profiles, bool permanent, string title)
        {
            InitializeComponent();
            this.Title = title;
            this.orgState = orgState;
            this.profiles = profiles;
            this.permanent = permanent;
            update.Interval = 1000;
            // The handler is attached before Start so that no tick is raised without it; Interval
            // is in milliseconds, giving one tick per second.
            update.Tick += new System.EventHandler(this.update_Tick);
            update.Start();
        }

        private void update_Tick(object sender, System.EventArgs e)
        {

        }
    }

    //Converter for the service status colors
    [System.Windows.Data.ValueConversion(typeof(System.ServiceProcess.ServiceControllerStatus), typeof(System.Windows.Media.SolidColorBrush))]
    public class StatusColorConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts from ServiceState to Color
        /// </summary>
        private static System.Windows.Media.SolidColorBrush StatusToColor(System.ServiceProcess.ServiceControllerStatus state)
        {
            try
            {
                // Running maps to green and Stopped to gray; every pending or paused state falls
                // to light gray. For example, StopPending gives light gray.
                switch (state)
                {
                    case System.ServiceProcess.ServiceControllerStatus.ContinuePending:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
                    case System.ServiceProcess.ServiceControllerStatus.Paused:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
                    case System.ServiceProcess.ServiceControllerStatus.PausePending:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
                    case System.ServiceProcess.ServiceControllerStatus.Running:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                    case System.ServiceProcess.ServiceControllerStatus.StartPending:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
                    case System.ServiceProcess.ServiceControllerStatus.Stopped:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                    case System.ServiceProcess.ServiceControllerStatus.StopPending:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
                    default:
                        // Any value outside the named statuses, such as a cast integer, also gets
                        // light gray.
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);

                }
            }
            catch (System.Exception e)
            {
                // On an exception, the message is logged and light blue is returned, a colour no
                // status case uses.
                DbgOut.WriteLine(e.Message);
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightBlue);
            }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast sits outside StatusToColor's try, so a null value or one of
            // another type throws to the binding rather than getting the fallback colour.
            return StatusToColor((System.ServiceProcess.ServiceControllerStatus)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way only; a TwoWay or OneWayToSource binding that writes back
            // ends here.
            throw new NotSupportedException();
        }

        #endregion
    }

    //Converter for the service startup type colors
    [System.Windows.Data.ValueConversion(typeof(ServiceStartupType), typeof(System.Windows.Media.SolidColorBrush))]
    public class StartTypeColorConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts from ServiceStartupType to Color
        /// </summary>
        private static System.Windows.Media.SolidColorBrush StartupTypeToColor(ServiceStartupType startup)
        {
            try
            {

                // Automatic maps to green, AutomaticTriggered to blue, Manual to red and Disabled
                // to gray; Boot, System and ManualTriggered map to light gray.
                switch (startup)
                {
                    case ServiceStartupType.Automatic:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                    case ServiceStartupType.Boot:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
                    case ServiceStartupType.AutomaticTriggered:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
                    case ServiceStartupType.Disabled:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                    case ServiceStartupType.ManualTriggered:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
                    case ServiceStartupType.Manual:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    case ServiceStartupType.System:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
                    default:
                        // Any startup value not listed above is drawn in black.
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);

                }
            }
            catch (System.Exception e)
            {
                DbgOut.WriteLine(e.Message);
                // The fallback after a logged exception is red, the same colour used for Manual.
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // As with the status converter, a bad value fails at this cast, outside the try in
            // StartupTypeToColor.
            return StartupTypeToColor((ServiceStartupType)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // There is no mapping from a brush back to a startup type, so writing back throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
