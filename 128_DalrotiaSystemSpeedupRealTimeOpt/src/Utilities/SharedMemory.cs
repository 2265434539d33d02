/*
 * Publishes one double to other processes through a named 8-byte memory-mapped region and guards
 * each write with a global named mutex. Setup runs on a background task, and writes are dropped
 * until it has succeeded.
 */
using Dalrotia.Optimizer.Common.Tools;
using System;
using System.IO.MemoryMappedFiles;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Utilities
{
  public class SharedMemory
  {
    private MemoryMappedFile _mmf;
    private MemoryMappedViewAccessor _accessor;
    private Mutex _mmfMutex;
    /// <summary>
    /// Set only after the map, view and mutex all exist, so a failed setup turns every later write
    /// into a silent no-op.
    /// </summary>
    private bool _sharedMemoryOk;

    public SharedMemory()
    {
      Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory.Start("SharedMemory", () =>
      {
        try
        {
          _mmf = MemoryMappedFile.CreateOrOpen("0E279632-BAF5-481A-B007-7EF42074781F", 8L);
          _accessor = _mmf.CreateViewAccessor(0L, 8L);
          // Everyone gets full control of the mutex, so processes under other accounts can open
          // and wait on it.
          MutexAccessRule rule = new MutexAccessRule((IdentityReference) new SecurityIdentifier(WellKnownSidType.WorldSid, (SecurityIdentifier) null), MutexRights.FullControl, AccessControlType.Allow);
          MutexSecurity mutexSecurity = new MutexSecurity();
          mutexSecurity.AddAccessRule(rule);
          bool createdNew;
          _mmfMutex = new Mutex(false, "Global\\" + "Dalrotia.SystemSpeedup.RealTimeOptimizer.SharedMemoryMutex", out createdNew, mutexSecurity);
          _sharedMemoryOk = true;
          Log.Spam(LogModule.RTO, "Mutex & Shared Memory created");
        }
        catch (Exception ex)
        {
          Log.Warning(LogModule.RTO, ex.Message);
        }
      });
    }

    public void WriteToMemory(double value)
    {
      // Waits at most 100 ms for the mutex; on timeout the value is dropped rather than written.
      if (!_sharedMemoryOk || !_mmfMutex.WaitOne(100))
        return;
      // The eight bytes at offset 0 hold exactly one double, which fills the whole region.
      _accessor.Write(0L, value);
      Log.Spam(LogModule.RTO, "WriteToMemory: " + value.ToString());
      _mmfMutex.ReleaseMutex();
    }
  }
}
