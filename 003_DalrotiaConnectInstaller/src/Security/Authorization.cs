// Stand-in for macOS Authorization Services (Security framework), which AuthorizationContext
// wraps. There is no administrator prompt on this machine: rights are granted as the process's own,
// and a privileged tool is started as a plain child process with those rights.
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Dalrotia.Connect.Installer.Security
{
    public static class NativeApi
    {
        public const int ErrAuthorizationSuccess = (int)AuthorizationStatus.Success;
        public const int ErrAuthorizationCanceled = (int)AuthorizationStatus.Canceled;
    }

    public class AuthorizationParameters
    {
        public string PathToSystemPrivilegeTool { get; set; }
    }

    public class AuthorizationEnvironment
    {
        public string Prompt { get; set; }
    }

    public class Authorization : IDisposable
    {
        private Authorization() { }

        public static Authorization Create(AuthorizationFlags flags) => new Authorization();

        public int CopyRights(AuthorizationParameters parameters, AuthorizationEnvironment environment, AuthorizationFlags flags)
        {
            return NativeApi.ErrAuthorizationSuccess;
        }

        /// <summary>
        /// Starts the tool without waiting for it. Under Mono the process's main module is the
        /// runtime, so the running program is passed to it first.
        /// </summary>
        public int ExecuteWithPrivileges(string pathToTool, AuthorizationFlags flags, string[] args)
        {
            var arguments = args.AsEnumerable();
            if (Type.GetType("Mono.Runtime") != null && pathToTool == Process.GetCurrentProcess().MainModule.FileName)
                arguments = new[] { Assembly.GetEntryAssembly().Location }.Concat(arguments);
            try
            {
                Process.Start(new ProcessStartInfo(pathToTool, string.Join(" ", arguments.Select(a => "'" + a.Replace("'", "'\\''") + "'")))
                    { UseShellExecute = false });
                return NativeApi.ErrAuthorizationSuccess;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return (int)AuthorizationStatus.ToolExecuteFailure;
            }
        }

        public void Dispose()
        {
        }
    }
}
