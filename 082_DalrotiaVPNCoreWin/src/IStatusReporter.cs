/*
 * Disposable contract that reports status as JSON asynchronously and starts periodic reporting
 * from a delay and an interval.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace Dalrotia.VPN.Core.Win
{
    public interface IStatusReporter : IDisposable
    {
        Task<JToken> ReportStatus();

        void Start(int delayTimeout, TimeSpan updateInterval);
    }
}
