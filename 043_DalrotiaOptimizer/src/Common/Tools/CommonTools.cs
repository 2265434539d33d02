// Common.Tools classes that the Optimizer programs call and no first-commit file declares, written from their calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Core.Common.Library;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Common.Tools
{
    public static class CommonFunctions
    {
        public static void SetEnglishCulture() => GlobalFunctions.SetEnglishCulture();

        /// <summary>Saves the report under %ProgramData%\Dalrotia\&lt;product&gt;\ErrorReports; withDetails adds the stack trace.</summary>
        public static void CreateErrorReport(Exception ex, string product, bool withDetails)
        {
            try
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", product, "ErrorReports");
                Directory.CreateDirectory(folder);
                var id = string.Concat((ex.GetType().Name + "_" + (ex.TargetSite?.Name ?? "unknown")).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
                File.WriteAllText(Path.Combine(folder, id + ".txt"), withDetails ? ex.ToString() : ex.Message);
            }
            catch (Exception)
            {
                // an error report that can't be written is dropped
            }
        }
    }

    /// <summary>The machine id the installer stores under HKCR\{80b8c23c-...}\machine; empty when absent.</summary>
    public static class DeviceId
    {
        public static string Get()
        {
            try
            {
                using (var key = Registry.ClassesRoot.OpenSubKey("{80b8c23c-16e0-4cd8-bbc3-cecec9a78b79}"))
                    return key?.GetValue("machine") as string ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.General, "reading device id failed: " + ex.Message);
                return string.Empty;
            }
        }
    }

    /// <summary>The id error reports are sent under: the device id, or a random id kept in the user's registry when there is none.</summary>
    public static class SentryId
    {
        public static string Get()
        {
            var id = DeviceId.Get();
            if (!string.IsNullOrEmpty(id)) return id;
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Dalrotia\ErrorReporter"))
            {
                id = key.GetValue("SentryId") as string;
                if (string.IsNullOrEmpty(id)) key.SetValue("SentryId", id = Guid.NewGuid().ToString());
                return id;
            }
        }
    }

    /// <summary>
    /// Keeps the given files open (so they can't be swapped) and checks each with the first commit's start-up
    /// verifier (124: certificate chain for code signing, and the maker's name and organisation). The host (037)
    /// uses 117's fuller AssemblyLoadVerifier; this form stays for the callers that pass publishers and file lists.
    /// </summary>
    public sealed class AssemblyLoadVerifier : IDisposable
    {
        private readonly List<FileStream> _locks = new List<FileStream>();

        public AssemblyLoadVerifier(AppDomain domain, string processName, string[] subjects) { }

        public AssemblyLoadVerifier(AppDomain domain) { }

        /// <summary>Locks and checks one file of the program's folder (lockFile is kept for the callers; the file is always held).</summary>
        public bool VerifyAssembly(string fileName, bool lockFile) =>
            LockAndVerifyAssemblies(new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName) });

        public bool LockAndVerifyAssemblies(IEnumerable<string> fileNames)
        {
            foreach (var file in fileNames)
            {
                try
                {
                    _locks.Add(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read));
                }
                catch (Exception)
                {
                    return false;
                }
                if (!Dalrotia.Optimizer.Common.Tools.FileAuthentication.StartupAssemblyLoadVerifier.VerifyAssembly(file))
                    return false;
            }
            return true;
        }

        public void Dispose() => _locks.ForEach(l => l.Dispose());
    }
}
