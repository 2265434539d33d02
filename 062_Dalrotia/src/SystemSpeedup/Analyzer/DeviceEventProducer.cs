/*
 * Exposes the analyzer and the installed-apps reporter to the host as an IDeviceEventProducer
 * exported through MEF. Start wires both sources to one handler, which logs each AnalyzerEventArgs
 * and re-raises it as DeviceEventCreatedEventArgs carrying the event type and parameters. Stop
 * undoes that wiring.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.Connect.Plugin.Interface;
using Dalrotia.Optimizer.Analyzer;
using Dalrotia.Optimizer.Analyzer.Scanners;
using Dalrotia.SystemSpeedup.Analyzer.SoftwareDetector;

namespace Dalrotia.SystemSpeedup.Analyzer
{
    [Export(typeof(IDeviceEventProducer))]
    public class DeviceEventProducer : IDeviceEventProducer
    {
        public event EventHandler<DeviceEventCreatedEventArgs> DeviceEventCreated;
        private readonly Analyzer _analyzer = new Analyzer();
        private readonly InstalledAppsReporter _instReporter = new InstalledAppsReporter();
        /// <summary>
        /// The analyzer runs only when IsSpeedupInstalled returns false, while the reporter always
        /// starts. Separate try blocks let one source start even if the other throws.
        /// </summary>
        public void Start()
        {
            try
            {
                if (!_analyzer.IsSpeedupInstalled())
                {
                    _analyzer.OnAnalyzerEvent += OnOnAnalyzerEvent;
                    _analyzer.Start();
                }
            }
            catch (Exception e)
            {
                Log.Add("Starting plugin error: " + e.Message);
            }

            try
            {
                _instReporter.OnReporterEvent += OnOnAnalyzerEvent;
                _instReporter.OnCheck += SoftwareDetector.SoftwareDetector.DetectSoftware;
                _instReporter.Start();
            }
            catch (Exception e)
            {
                Log.Add("Starting plugin error: " + e.Message);
            }
        }

        /// <summary>
        /// Runs on whichever timer thread raised the analyzer or reporter event. The local copy of
        /// DeviceEventCreated keeps the null check and the call on the same handler, and exceptions
        /// from the conversion or from subscribers are logged rather than rethrown.
        /// </summary>
        void OnOnAnalyzerEvent(object sender, AnalyzerEventArgs analyzerEventArgs)
        {
            try
            {
                Log.Add("Report event: " + analyzerEventArgs);
                var handler = DeviceEventCreated;
                if (handler != null)
                {
                    handler(this, new DeviceEventCreatedEventArgs(analyzerEventArgs.EventType, analyzerEventArgs.GetParameters()));
                }
            }
            catch (Exception e)
            {
                Log.Add("Reporting event error: " + e.Message);
            }
        }

        public void Stop()
        {
            try
            {
                // The installed check runs again here, so the analyzer is stopped and unsubscribed
                // only if the check still reports false at this moment.
                if (!_analyzer.IsSpeedupInstalled())
                {
                    _analyzer.Stop();
                    _analyzer.OnAnalyzerEvent -= OnOnAnalyzerEvent;
                }
            }
            catch (Exception e)
            {
                Log.Add("Stopping plugin error: " + e.Message);
            }
            try
            {
                _instReporter.Stop();
            }
            catch (Exception e)
            {
                Log.Add("Stopping plugin error: " + e.Message);
            }
        }
    }
}
