/*
 * Measures network throughput by reading the raw "Bytes Sent/sec" and "Bytes Received/sec" values
 * of every "Network Interface" counter instance, waiting one second, reading them again, and
 * returning the summed differences. If one instance fails, the failure is logged, the counters are
 * rebuilt with lodctr /R at most once, and zeros are returned. If anything else fails, the first
 * such failure forces a rebuild and one retry, and later ones return zeros.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	using System;
	using System.Diagnostics;
	using System.Threading;
	using Dalrotia.Optimizer.Common.Tools;
	using Dalrotia.SystemSpeedup.Core.Common.Library;
	using Log = Dalrotia.SystemSpeedup.Core.Common.Library.Log;
	using LogModule = Dalrotia.SystemSpeedup.Core.Common.Library.LogModule;
	using Dalrotia.SystemSpeedup.Core.Services.Interface;

	public class NetworkTrafficBackend : INetworkTrafficBackend
	{
	    /// <summary>
	    /// Becomes true after the first complete sample or the first forced rebuild. Once it is
	    /// true, outer failures return zeros instead of retrying.
	    /// </summary>
	    private bool _initialized;

		/// <summary>
		/// Becomes true after any rebuild, so the per-instance error path runs lodctr only once per
		/// backend object.
		/// </summary>
		private bool _hasTriedRebuilding;

		public NetworkTraffic GetNetworkTraffic()
		{
			try
			{
				var category = new PerformanceCounterCategory("Network Interface");
				var instanceNames = category.GetInstanceNames();
                // Totals are first reduced by the earlier readings and then increased by the later
                // ones, which leaves later minus earlier. For example, readings of 5000 and then
                // 7500 give 2500.
                var bytesSent = 0;
                var bytesReceived = 0;

				foreach (var instance in instanceNames)
				{
					try
					{
						var bytesSentCounter = new PerformanceCounter("Network Interface", "Bytes Sent/sec", instance);
						var bytesReceivedCounter = new PerformanceCounter("Network Interface", "Bytes Received/sec", instance);

						bytesSent -= (int)bytesSentCounter.RawValue;
						bytesReceived -= (int)bytesReceivedCounter.RawValue;
					}
					catch (Exception ex)
					{
                        Log.Error(LogModule.SystemSpeedupHost, "Could not get network traffic: " + ex.Message);
						this.RebuildPerformanceCounters(true);
						return new NetworkTraffic { BytesReceived = 0, BytesSend = 0 };
					}
				}

				// Blocks the calling thread for about a second, so the differences are roughly
				// bytes per second.
				Thread.Sleep(1000);

				foreach (var instance in instanceNames)
				{
					try
					{
						var bytesSentCounter = new PerformanceCounter("Network Interface", "Bytes Sent/sec", instance);
						var bytesReceivedCounter = new PerformanceCounter("Network Interface", "Bytes Received/sec", instance);

						bytesSent += (int)bytesSentCounter.RawValue;
						bytesReceived += (int)bytesReceivedCounter.RawValue;
					}
					catch (Exception ex)
					{
                        Log.Error(LogModule.SystemSpeedupHost, "Could not get network traffic: " + ex.Message);
						this.RebuildPerformanceCounters(true);
						return new NetworkTraffic { BytesReceived = 0, BytesSend = 0 };
					}
				}

			    this._initialized = true;
				return new NetworkTraffic { BytesReceived = bytesReceived, BytesSend = bytesSent };
			}
			catch (Exception)
			{
			    if (this._initialized)
			    {
			        return new NetworkTraffic { BytesReceived = 0, BytesSend = 0 };
			    }

                // Passing false forces the rebuild even if one was already tried. The flag is set
                // before the recursive call, so a second failure returns zeros instead of
                // recursing again.
                this.RebuildPerformanceCounters(false);
			    this._initialized = true;
                return this.GetNetworkTraffic();
			}
		}

		private void RebuildPerformanceCounters(bool onlyTryOnce)
		{
			if (onlyTryOnce && this._hasTriedRebuilding) return;

            Log.Info(LogModule.SystemSpeedupHost, "Started rebuilding performance counters...", false);
			// lodctr /R rebuilds the Windows performance counter settings.
			ProcessLauncher.StartAndWait("cmd.exe", "/c lodctr /R");
            Log.Info(LogModule.SystemSpeedupHost, "Rebuilding performance counters is done", false);

			this._hasTriedRebuilding = true;
		}
	}
}
