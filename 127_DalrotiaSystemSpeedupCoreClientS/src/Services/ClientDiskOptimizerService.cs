/*
 * Client-side proxy for the disk optimizer host. The profile methods hand their own reflection
 * info, plus any args, to the inherited SendRequest and return its typed reply. OpenShortcut never
 * contacts the host; it launches a Windows settings tool through cmd.exe instead. SetActiveProfile
 * is the one call that blocks, polling GetActivationStatus until the host leaves InProgress. The
 * two launch helpers differ: RunCommand starts cmd.exe directly, while RunCommandElevated expands
 * the command to a full system-folder path and goes through ProcessLauncher.StartAs.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;


namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
  public class ClientDiskOptimizerService : ClientBaseService, IDiskOptimizerServiceClient, 
                                            IDiskOptimizerServiceBase
  {
    #region Class members and constructor
    protected override Type HostServiceType => typeof(IDiskOptimizerServiceHost);

    /// <summary>
    /// Builds a full path under the Windows folder, choosing Sysnative on a 64-bit OS; Sysnative is
    /// the alias a 32-bit process uses to reach the native System32 rather than the redirected one.
    /// For example, with windir at C:\Windows on 64-bit Windows, SystemPropertiesProtection.exe
    /// becomes C:\Windows\Sysnative\SystemPropertiesProtection.exe.
    /// </summary>
    private static string ExpandCommand(string command)
    {
      return Path.Combine(Path.Combine(Environment.ExpandEnvironmentVariables("%windir%"), Environment.Is64BitOperatingSystem ? "Sysnative" : "System32"), command);
    }
    
    /// <summary>
    /// The started process is neither awaited nor checked, and a failure to start is only logged,
    /// so callers cannot tell that it failed.
    /// </summary>
    private void RunCommand(string command)
    {
      try
      {
        var proc = new Process();
        proc.StartInfo = new ProcessStartInfo()
        {
          WindowStyle = ProcessWindowStyle.Hidden,
          FileName = "cmd.exe",
          Arguments = "/C   " + command,
          CreateNoWindow = true
        };
        proc.Start();
      }
      catch (Exception e)
      {
        Log.Error(LogModule.DiskOptimizer, string.Format("Cannot execute disk optimizer command {0}: {1}", command, e.Message));
      }

    }
    private void RunCommandElevated(string command)
    {
      ProcessLauncher.StartAs(Environment.ExpandEnvironmentVariables("%windir%\\system32\\cmd.exe"), "/C " + ExpandCommand(command), null, ProcessWindowStyle.Hidden);
    }

    #endregion

    #region IDiskOptimizerServiceClient impl.
    public DiskOptimizerGetProfilesResponse GetProfiles()
    {
      return SendRequest<DiskOptimizerGetProfilesResponse>(MethodInfo.GetCurrentMethod());
    }

    public DefaultResponse SetActiveProfile(DiskOptimizerSetProfileArgs args)
    {
      DefaultResponse response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
      // Only a successful request triggers the wait, and the value returned is still the original
      // request's reply, not the final activation status.
      if (response.Response == EResponse.Success)
      {
        // wait untils operation finishes, because it is asnychronus
        for (DefaultResponse resp = GetActivationStatus();resp.Response == EResponse.InProgress;resp = GetActivationStatus())
        {
          // Polls every 250 ms with no upper bound, so the caller stays blocked for as long as the
          // host reports InProgress.
          Thread.Sleep(250);
        }
      }

      return response;
    }

    public DiskOptimizerGetActiveProfileResponse GetActiveProfile()
    {
      return SendRequest<DiskOptimizerGetActiveProfileResponse>(MethodInfo.GetCurrentMethod());
    }

    public DefaultResponse GetActivationStatus()
    {
      return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
    }

    public DiskOptimizerGetProfileStateResponse GetSystemState()
    {
      return SendRequest<DiskOptimizerGetProfileStateResponse>(MethodInfo.GetCurrentMethod());
    }

    public DefaultResponse OpenShortcut(DiskOptimizerOpenShortcutArgs args)
    {
      switch(args.Shortcut)
      {
        case DiskOptimizerShortcut.PageFile:
          RunCommandElevated(@"SystemPropertiesPerformance.exe /pagefile");
          break;
        case DiskOptimizerShortcut.PowerProfile:
          RunCommand(@"powercfg.cpl");
          break;
        case DiskOptimizerShortcut.RestorePoint:
          RunCommandElevated(@"SystemPropertiesProtection.exe");
          break;
        default:
          return new DefaultResponse { Response = EResponse.Failed };
      }
      // Success means a launch was attempted; RunCommand swallows start errors, so this is
      // returned even if the tool did not open.
      return new DefaultResponse { Response = EResponse.Success };
    }
    #endregion
  }
}
