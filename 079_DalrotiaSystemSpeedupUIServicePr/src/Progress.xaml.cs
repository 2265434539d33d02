/*
 * Shows a small window with localized status text and a progress bar during profile activation.
 * Update sets the text to the optimizing message when a service is starting and to the processing
 * message otherwise, appends the service name, moves the bar and closes the window at 100. When
 * the window loads, it starts ThreadToStart if one was set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Host.Library.WinServices;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Localization = Dalrotia.SystemSpeedup.UI.Resources.Text.Localization;



namespace Dalrotia.SystemSpeedup.UI.ServiceProfiler
{
    public partial class Progress : Window
    {
        public static string languageID = "en-EN";

        /// <summary>
        /// Started only after the window has loaded, so the work begins once the window is showing.
        /// </summary>
        public Thread ThreadToStart { get; set; }

        /// <summary>
        /// For 40, starting true and service "Spooler", the text becomes the optimizing message
        /// followed by " Spooler", and the bar moves to 40.
        /// </summary>
        public void Update(int percentage, bool starting, IServiceBase service)
        {
            if (service != null)
                Log.Info(LogModule.GlassSvcProfiler, "Progress.Update: " + service.Name + " " + percentage + " " + starting);
            else
                Log.Info(LogModule.GlassSvcProfiler, "Progress.Update: " + percentage + " " + starting);

            string processingString = Localization.ProcessingServices;
                if (starting)
                    processingString = Localization.OptimizingServices;
            ActionText.Text = processingString;
            ActionProgress.Value = percentage;

            if (service != null)
                ActionText.Text += " " + service.Name;

            // Closing here ends this instance, and MainWindow creates a new Progress for each run.
            if (percentage == 100)
                Close();
        }

        public Progress()
        {
            Log.Info(LogModule.GlassUI, "Progress creating...");
            InitializeComponent();
            ActionText.Text = Localization.ProcessingServices;
            Log.Info(LogModule.GlassSvcProfiler, "Progress ...creating");
            this.Loaded += MainDialog_Loaded;
        }

        void MainDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Info(LogModule.GlassSvcProfiler, "Progress loaded");
            if (ThreadToStart != null)
                ThreadToStart.Start();
        }
    }
}
