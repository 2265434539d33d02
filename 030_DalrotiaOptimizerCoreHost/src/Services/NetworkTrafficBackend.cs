/*
 * Samples network throughput from the Windows "Network Interface" performance counters.
 * GetNetworkTraffic reads each interface's raw sent and received byte totals, waits one second,
 * reads them again and reports the summed difference. The _initialized flag is set after the first
 * successful sample or after one rebuild attempt, and it decides whether a failure to open the
 * counter category starts a counter rebuild and retry or just yields zeros.
 */
namespace Dalrotia.Optimizer.Core.Host.Services
{
    using System.Diagnostics;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Core.Common.Library;
    using Dalrotia.Optimizer.Core.Services.Interface;

    /// <summary>
    /// Implementation for the network traffic backend.
    /// </summary>
    public class NetworkTrafficBackend : INetworkTrafficBackend
    {
        /// <summary>
        /// Log module used by the network traffic backend.
        /// </summary>
        private const int NetworkLogModule = 64;

        /// <summary>
        /// Whether it was initialized for the first time.
        /// </summary>
        private bool _initialized = false;

        #region Interface methods
        /// <summary>
        /// Gets the network traffic.
        /// </summary>
        /// <returns>
        /// Network traffic object.
        /// </returns>
        public NetworkTraffic GetNetworkTraffic()
        {
            // The outer try catches failures outside the per-instance loops, such as opening the
            // category, while the inner tries turn any single counter failure into an all-zero
            // result.
            try
            {
                var category = new PerformanceCounterCategory("Network Interface");
                var instancenames = category.GetInstanceNames();

                // Both totals start at zero, lose the first raw readings and gain the second ones,
                // so each ends as the bytes moved in the one-second window; for example raw
                // 1,000,000 then 1,050,000 gives 50,000.
                int bytesSent = 0;
                int bytesReceived = 0;

                foreach (string instancename in instancenames)
                {
                    try
                    {
                        var sendCounter = new PerformanceCounter("Network Interface", "Bytes Sent/sec", instancename);
                        var receiveCounter = new PerformanceCounter("Network Interface", "Bytes Received/sec", instancename);

                        bytesSent -= (int)sendCounter.RawValue;
                        bytesReceived -= (int)receiveCounter.RawValue;
                    }
                    catch (System.Exception e)
                    {
                        Log.Error((LogModule)NetworkLogModule, "Could not get network traffic: " + e.Message);
                        return new NetworkTraffic() { BytesReceived = 0, BytesSend = 0 };
                    }
                }

                // Blocks the calling thread for one second, which sets the sampling window.
                System.Threading.Thread.Sleep(1000);

                foreach (string instancename in instancenames)
                {
                    try
                    {
                        var sendCounter = new PerformanceCounter("Network Interface", "Bytes Sent/sec", instancename);
                        var receiveCounter = new PerformanceCounter("Network Interface", "Bytes Received/sec", instancename);

                        bytesSent += (int)sendCounter.RawValue;
                        bytesReceived += (int)receiveCounter.RawValue;
                    }
                    catch (System.Exception e)
                    {
                        Log.Error((LogModule)NetworkLogModule, "Could not get network traffic: " + e.Message);
                        return new NetworkTraffic() { BytesReceived = 0, BytesSend = 0 };
                    }
                }

                _initialized = true;

                return new NetworkTraffic() { BytesReceived = bytesReceived, BytesSend = bytesSent };
            }
            catch (System.Exception)
            {
                // Once initialized, a failure returns zeros instead of rebuilding the counters
                // again.
                if (_initialized)
                {
                    return new NetworkTraffic() { BytesReceived = 0, BytesSend = 0 };
                }
                else
                {
                    Log.Info((LogModule)NetworkLogModule, "Started rebuilding performance counters...");

                    // Rebuilds the performance counter registrations with lodctr and waits for the
                    // command to exit.
                    ProcessLauncher.StartAndWait(@"cmd.exe", @"/c lodctr /R");

                    Log.Info((LogModule)NetworkLogModule, "Rebuilding performance counters is done");

                    // Setting the flag before the recursive call limits recovery to one retry,
                    // because a second failure takes the branch above and returns zeros.
                    _initialized = true;

                    return GetNetworkTraffic();
                }
            }
        }
        #endregion
    }
}
