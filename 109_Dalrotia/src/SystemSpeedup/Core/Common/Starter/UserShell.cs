/*
 * Declares the ShellExecuteAsOriginalUser export of the native UserShell library, which
 * Utils.WriteUMH calls to relaunch the starter as the original user; its Win32 BOOL result is
 * marshalled to bool.
 */
using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.Core.Common.Starter
{
    public static class UserShell
    {
        [DllImport("Dalrotia.SystemSpeedup.Core.Common.UserShell.dll", EntryPoint = "ShellExecuteAsOriginalUser")]
        public static extern bool ShellExecuteAsOriginalUser(
            [MarshalAs(UnmanagedType.LPWStr)] string exeName,
            [MarshalAs(UnmanagedType.LPWStr)] string parameters, 
            [MarshalAs(UnmanagedType.LPWStr)] string directory, 
            [MarshalAs(UnmanagedType.LPWStr)] string verb, 
            int show);
    }
}
