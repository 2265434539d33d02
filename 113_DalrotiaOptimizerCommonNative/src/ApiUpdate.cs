/*
 * Exposes the native update library to managed code as static P/Invoke calls keyed by an integer
 * application identifier, plus the codes for reading the check result. Strings pass as UTF-16, and
 * SetLastError lets Marshal.GetLastWin32Error be read right after a call.
 */
using System.Runtime.InteropServices;

namespace Dalrotia.Optimizer.Common.Native
{
    public static class ApiUpdate
    {
        /// <summary>
        /// UpdateV1Check returns a plain int to compare with these values; other codes pass through
        /// unmapped.
        /// </summary>
        public const int CheckResultAvailable = 1;
        public const int CheckResultNotAvailable = 0;
        public const int CheckResultUnknown = -1;
        public const int CheckResultError = -2;

        [DllImport("Dalrotia.Optimizer.Common.Native.Library.dll", EntryPoint = "UpdateV1Check", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int UpdateV1Check(int application);

        [DllImport("Dalrotia.Optimizer.Common.Native.Library.dll", EntryPoint = "UpdateV1Download", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UpdateV1Download(int application, [MarshalAs(UnmanagedType.LPWStr)] string tempDir);

        [DllImport("Dalrotia.Optimizer.Common.Native.Library.dll", EntryPoint = "UpdateV1Install", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UpdateV1Install(int application, bool verySilent);

        /// <summary>
        /// The marshaler copies the returned string and frees the native buffer with CoTaskMemFree,
        /// so the library must allocate it that way.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        [DllImport("Dalrotia.Optimizer.Common.Native.Library.dll", EntryPoint = "UpdateV1UpdateFile", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern string UpdateV1UpdateFile(int application);

        [return: MarshalAs(UnmanagedType.LPWStr)]
        [DllImport("Dalrotia.Optimizer.Common.Native.Library.dll", EntryPoint = "UpdateV1LastError", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern string UpdateV1LastError(int application);
    }
}
