/*
 * Runs manual product update commands (check, download, download-and-install) on a background
 * task, one at a time, and lets the client poll for the outcome. Each public command refuses to
 * start while _commandTask is still running. Otherwise it stores the new task and returns Success
 * at once. The task's delegate writes its outcome to _lastResult and then clears _commandTask.
 * GetStatus reads both fields to report Busy or the last outcome, and the backend is resolved from
 * the Unity container on first use and cached.
 */
using System;
using System.Security;
using System.Timers;
using Microsoft.Practices.Unity;

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Host.Interfaces.BackendInterfaces;
using Dalrotia.Optimizer.Core.Services.Interface;

using Dalrotia.Optimizer.Core.Common.Library;

namespace Dalrotia.Optimizer.Core.Host.Services
{
  public class ManualProductUpdateService : HostBaseService, IManualProductUpdateServiceHost
  {
    [Dependency]
    public IUnityContainer Container { get; set; }

    /// <summary>
    /// Resolves the backend once and caches it. When the container has no registration this returns
    /// null, the command's call on it throws a NullReferenceException, and the delegate's catch
    /// turns that into Error.
    /// </summary>
    private IProductUpdateBackend GetBackend()
    {
      if(_backend == null && Container.IsRegistered<IProductUpdateBackend>())
        _backend = Container.Resolve<IProductUpdateBackend>();
      return _backend;
    }

    /// <summary>
    /// Builds a path under the machine-wide application data folder, ending in a backslash, which
    /// Download passes to the backend as its target.
    /// </summary>
    private string GetTempFolder()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dalrotia\\Optimizer\\Update\\";
    }

    public DefaultResponse Check()
    {
      // A command still running rejects any new one. _commandTask is cleared by the running delegate
      // itself, which can end before it is stored here, so a finished task is not busy.
      if(_commandTask?.IsCompleted == false)
        return new DefaultResponse { Response = EResponse.Invalid };

      _commandTask = Dalrotia.Optimizer.Core.Common.Library.TaskFactory.Start("ManualProductUpdateCheckCommand",
      delegate
      {
        Log.Verbose(LogModule.UpdateService, "Checking manually for updates ...");
        try
        {
          // A backend code of 0 maps to NoUpdate and 1 to UpdateAvailable; any other value counts
          // as Error.
          switch(GetBackend().Check())
          {
            case 0  :
              _lastResult = ManualProductUpdateResult.NoUpdate;
            break;
            case 1  :
              _lastResult = ManualProductUpdateResult.UpdateAvailable;
            break;
            default :
              _lastResult = ManualProductUpdateResult.Error;
            break;
          }
        }
        catch(Exception exception)
        {
          _lastResult = ManualProductUpdateResult.Error;
          Log.Error(LogModule.UpdateService, "Checking manually for updates error: " + exception.Message);
        }
        Log.Verbose(LogModule.UpdateService, "Checking manually for updates result: " + _lastResult);
        _commandTask = null;
      });

      return new DefaultResponse { Response = EResponse.Success };
    }

    public DefaultResponse Install()
    {
      // Follows the same single-command rule as Check; Install, Download and Check share one
      // _commandTask, so a running one blocks the others.
      if(_commandTask?.IsCompleted == false)
        return new DefaultResponse { Response = EResponse.Invalid };

      _commandTask = Dalrotia.Optimizer.Core.Common.Library.TaskFactory.Start("ManualProductUpdateCheckCommand",
      delegate
      {
        try
        {
          IProductUpdateBackend backend = GetBackend();
          // A nonzero return counts as failure; the task is cleared before the early return so the
          // next command is accepted.
          if(backend.DownloadAndInstall(1) != 0)
          {
            _lastResult = ManualProductUpdateResult.Error;
            Log.Error(LogModule.UpdateService, "Download or installation of manual update failed");
            _commandTask = null;
            return;
          }
          _lastResult = ManualProductUpdateResult.Installed;
          Log.Info(LogModule.UpdateService, "Manual update successfully downloaded and installed");
        }
        catch(Exception exception)
        {
          _lastResult = ManualProductUpdateResult.Error;
          Log.Error(LogModule.UpdateService, "Downloading and/or installing manual update error: " + exception.Message);
        }
        _commandTask = null;
      });

      return new DefaultResponse { Response = EResponse.Success };
    }

    public DefaultResponse Download()
    {
      if(_commandTask?.IsCompleted == false)
        return new DefaultResponse { Response = EResponse.Invalid };

      _commandTask = Dalrotia.Optimizer.Core.Common.Library.TaskFactory.Start("ManualProductUpdateCheckCommand",
      delegate
      {
        try
        {
          IProductUpdateBackend backend   = GetBackend();
          // As in Install, any nonzero backend result is a failure and clears the task before
          // returning.
          if(backend.Download(GetTempFolder()) != 0)
          {
            _lastResult = ManualProductUpdateResult.Error;
            Log.Error(LogModule.UpdateService, "Download of manual update failed");
            _commandTask = null;
            return;
          }
          _lastResult = ManualProductUpdateResult.Downloaded;
          Log.Info(LogModule.UpdateService, "Manual update successfully downloaded");
        }
        catch(Exception exception)
        {
          _lastResult = ManualProductUpdateResult.Error;
          Log.Error(LogModule.UpdateService, "Downloading manual update error: " + exception.Message);
        }
        _commandTask = null;
      });

      return new DefaultResponse { Response = EResponse.Success };
    }

    public ManualProductUpdateGetStatusResponse GetStatus()
    {
      // While a command runs, Result still holds the previous command's outcome, not the pending
      // one.
      if(_commandTask?.IsCompleted == false)
        return new ManualProductUpdateGetStatusResponse { Response = EResponse.Busy, Result = _lastResult };
      return new ManualProductUpdateGetStatusResponse { Response = EResponse.Success, Result = _lastResult };
    }

    private System.Threading.Tasks.Task _commandTask;
    private IProductUpdateBackend _backend;
    /// <summary>
    /// Starts as Error, so polling before any command has finished reports Error.
    /// </summary>
    private ManualProductUpdateResult _lastResult = ManualProductUpdateResult.Error;
  }
}
