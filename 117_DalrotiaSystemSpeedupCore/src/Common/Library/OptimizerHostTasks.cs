using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using System;
using System.IO;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
  /// <summary>
  /// Contains methods to add various tasks to the optimizer host.
  /// </summary>
  public static class OptimizerHostTasks
  {
    /// <summary>
    /// Never throws: connection failure and any exception both yield false, and each outcome is
    /// logged.
    /// </summary>
    private static bool AddTask(string taskId, string executable, string arguments, TaskSchedule schedule, DateTime firstStart, bool catchUp, bool userSession)
    {
      try
      {
        var client = new OptimizerHostCommandsClient();
        if (!client.Connect())
        {
          Log.Warning(LogModule.HostTasks, $"Failed to connect to optimizer host");
          return false;
        }

        // The executable is resolved against the directory of this assembly, so the tool must be
        // installed beside this library; the host receives a full path rather than a bare file
        // name.
        var result = client.AddTask(taskId, Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), executable), arguments, schedule, firstStart, catchUp, userSession);
        // Disconnect is skipped if AddTask throws; the exception path returns false without
        // closing the client.
        client.Disconnect();
        Log.Info(LogModule.HostTasks, $"Optimizer host task {taskId} added: {result}", false);
        return result;
      }
      catch (Exception ex)
      {
        Log.Error(LogModule.HostTasks, $"Failed to add optimizer host task: {ex.Message}");
        return false;
      }
    }

    /// <summary>
    /// Adds a task to start the maintenance app when a user logs in.
    /// </summary>
    /// <returns><c>true</c> if successful; otherwise, <c>false</c>.</returns>
    public static bool AddMaintenanceLogonTask()
    {
      // The "{1}" placeholder is passed through unformatted, so it reaches the host literally.
      return AddTask("SystemSpeedupMaintenanceLogon", "Dalrotia.SystemSpeedup.Maintenance.exe", "-sessionlogon {1}", TaskSchedule.Logon, DateTime.MinValue, false, false);
    }

    /// <summary>
    /// Adds a task to start the realtime optimizer service after the host service starts.
    /// </summary>
    /// <returns><c>true</c> if successful; otherwise, <c>false</c>.</returns>
    public static bool AddRealTimeOptimizerStartTask()
    {
      // DateTime.MinValue is passed as the first start for every task here, with catch-up
      // disabled.
      return AddTask("SystemSpeedupRealTimeOptimizerStart", "Dalrotia.SystemSpeedup.RealTimeOptimizer.exe", "-norestore", TaskSchedule.OnSystemStart, DateTime.MinValue, false, false);
    }

    /// <summary>
    /// Adds a task to start the realtime optimizer client when a user logs in.
    /// </summary>
    /// <returns><c>true</c> if successful; otherwise, <c>false</c>.</returns>
    public static bool AddRealTimeOptimizerClientStartTask()
    {
      // Only this task passes true for userSession, unlike the other two tasks.
      return AddTask("SystemSpeedupRealTimeOptimizerClientStart", "Dalrotia.SystemSpeedup.RealTime.Client.exe", string.Empty, TaskSchedule.Logon, DateTime.MinValue, false, true);
    }
  }
}
