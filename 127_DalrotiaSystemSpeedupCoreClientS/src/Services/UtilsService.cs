/*
 * Client proxy for host utility calls. Most methods hand their reflection info and args to the
 * inherited SendRequest. ExecuteAsAdmin and CloseProcess do their work in this process instead:
 * ExecuteAsAdmin launches through ProcessLauncher, and CloseProcess gives TaskFactory.Start a
 * delegate that finds processes by name and closes them.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
  class UtilsService: ClientBaseService, IUtilsServiceClient, IUtilsServiceBase
  {
    protected override Type HostServiceType => typeof(IUtilsServiceHost);

    public UtilsService(string hostServiceRegistrationName)
      : base(hostServiceRegistrationName)
    {
    }

    #region IUtilsServiceClient impl.
    /// <summary>
    /// Returns Success only when StartAsFromAssemblyLocation gives a non-null result; a null result
    /// or any exception gives Failed, and the exception is discarded.
    /// </summary>
    public DefaultResponse ExecuteAsAdmin(UtilsExecutionArgs args)
    {
      try
      {
        if (ProcessLauncher.StartAsFromAssemblyLocation(args.Executable, args.Parameters) != null)
          return new DefaultResponse { Response = EResponse.Success };
      }
      catch (Exception)
      {
      }
      return new DefaultResponse { Response = EResponse.Failed };
    }
    public DefaultResponse CloseWindows()
    {
      return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
    }
    public UtilsVersionResponse GetOptimizerHostVersion()
    {
      return SendRequest<UtilsVersionResponse>(MethodInfo.GetCurrentMethod());
    }
    public UtilsGetDrivesResponse GetLocalDrives()
    {
      return SendRequest<UtilsGetDrivesResponse>(MethodInfo.GetCurrentMethod());
    }
    public UtilsGetSystemDriveTypeResponse GetSystemDriveType()
    {
      return SendRequest<UtilsGetSystemDriveTypeResponse>(MethodInfo.GetCurrentMethod());
    }
    public DefaultResponse RestartWindows()
    {
      return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
    }

    public UtilsResultBoolResponse GetProcessRunning(UtilsGetProcessRunningArgs args)
    {
      return SendRequest<UtilsResultBoolResponse>(args, MethodInfo.GetCurrentMethod());
    }

    public DefaultResponse CloseProcess(UtilsGetProcessRunningArgs args)
    {
      // Success is returned without waiting for the close work, so it does not mean any process
      // was found or closed.
      TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, new Action(()=>
      {
        // GetProcessesByName expects a bare name, so a path like C:\Apps\tool.exe is reduced to
        // tool, and every running process with that name is targeted.
        Process[] processList = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(args.Name));
        // ToList runs GracefulClose on every match first; only the processes for which it returned
        // false are then force-closed.
        var processesWithoutWindows = processList.Where(process => !ApplicationCloser.GracefulClose(process))
          .ToList();
        foreach (var process in processesWithoutWindows)
        {
          ApplicationCloser.ForceClose(process);
        }
      }), null);
      return new DefaultResponse { Response = EResponse.Success };
    }

    public UtilsGetFileIconResponse GetFileIcon(UtilsGetFileIconArgs args)
    {
      return SendRequest<UtilsGetFileIconResponse>(args, MethodInfo.GetCurrentMethod());
    }
    #endregion

  }
}
