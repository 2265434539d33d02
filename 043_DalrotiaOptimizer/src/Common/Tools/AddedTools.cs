// Added: Common.Tools classes that the Optimizer programs call and no first-commit file declares, written from their calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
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
    /// Keeps the given files open (so they can't be swapped) and checks that each carries an
    /// Authenticode certificate of one of the given publishers.
    /// </summary>
    public sealed class AssemblyLoadVerifier : IDisposable
    {
        private readonly string[] _subjects;
        private readonly List<FileStream> _locks = new List<FileStream>();

        public AssemblyLoadVerifier(AppDomain domain, string processName, string[] subjects) { _subjects = subjects; }

        /// <summary>The form the Optimizer's programs use: the publisher is the product's maker.</summary>
        public AssemblyLoadVerifier(AppDomain domain) : this(domain, null, new[] { "Dalrotia Operations GmbH & Co. KG", "Dalrotia Operations GmbH" }) { }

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
                    var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(file));
                    if (!_subjects.Any(s => cert.Subject.IndexOf("O=" + s, StringComparison.OrdinalIgnoreCase) >= 0 || cert.Subject.IndexOf("O=\"" + s, StringComparison.OrdinalIgnoreCase) >= 0))
                        return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        public void Dispose() => _locks.ForEach(l => l.Dispose());
    }
}
