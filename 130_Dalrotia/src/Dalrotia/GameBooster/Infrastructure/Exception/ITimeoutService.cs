// The contract TimeoutService implements and its handler delegate (as in SystemSpeedup's 075) (missing from the first commit).
using System;
using System.Threading;

namespace Dalrotia.GameBooster.Infrastructure.Exception
{
    public interface ITimeoutService
    {
        CancellationToken StartTimer(int period);
        CancellationToken StartTimer(int period, Action OnExpiredCallback);
        CancellationToken StartTimer(int period, ExpiredHandler handler);
    }

    public delegate void ExpiredHandler(CancellationTokenSource token, Timer timer);
}
