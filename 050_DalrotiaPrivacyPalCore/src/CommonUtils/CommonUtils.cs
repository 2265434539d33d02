// PrivacyPal's Core.CommonUtils helpers used by the host (missing from the first commit), written from
// their callers, with the native product library's loaders that this assembly calls.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Dalrotia.Optimizer.Common.Tools;

[assembly: InternalsVisibleTo("Dalrotia.PrivacyPal.Tests")]

namespace Dalrotia.PrivacyPal.Core.CommonUtils
{
    /// <summary>The licence store's values: UTF-8 text protected for this machine (DPAPI); empty data reads as "".</summary>
    public static class MyAHelper
    {
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Dalrotia.PrivacyPal.MyA");

        public static byte[] Encrypt(string value) => ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? ""), Entropy, DataProtectionScope.LocalMachine);

        public static string Decrypt(byte[] data)
        {
            if (data == null || data.Length == 0)
                return string.Empty;
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, Entropy, DataProtectionScope.LocalMachine));
        }
    }

    /// <summary>Restarting Windows is the host's part: the stand-in only logs the request.</summary>
    public static class PowerApi
    {
        public static void Reboot()
        {
            Log.Info(LogModule.PrivacyPal, "Reboot requested");
        }
    }

    /// <summary>Starts a program for the user of a session. Starting it in another user's session is a Windows
    /// host part (WTS tokens); here it starts in this process's session.</summary>
    public static class Impersonate
    {
        public static int StartInSession(string file, string arguments, uint sessionId = 0, bool hidden = false)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, CreateNoWindow = hidden }))
                return process?.Id ?? 0;
        }

        /// <summary>True when this process runs as the local system account.</summary>
        public static bool IsSystemContext() => System.Security.Principal.WindowsIdentity.GetCurrent().IsSystem;

        /// <summary>Restarting this program in the active user's session takes that user's WTS token (a Windows host
        /// part); here it can't be done, so false.</summary>
        public static bool ImpersonateSelfToCurrentUser() => false;
    }
}

namespace Dalrotia.Optimizer.Common.Native
{
    /// <summary>Declarations of the product's native library (a Windows host part) that the backends call.</summary>
    internal static class ApiFileEncrypter
    {
        [DllImport("Dalrotia.Optimizer.Common.Native.Library.dll", CharSet = CharSet.Unicode)]
        public static extern bool FileEncrypterV1Decrypt(string inputFile, string outputFile, string password);

        [DllImport("Dalrotia.Optimizer.Common.Native.Library.dll", CharSet = CharSet.Unicode)]
        public static extern bool FileEncrypterV1Hint(string inputFile, StringBuilder hint);
    }
}
