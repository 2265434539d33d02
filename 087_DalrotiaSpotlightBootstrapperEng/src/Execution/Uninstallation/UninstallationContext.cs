/*
 * Builds the run context for an uninstall from a command string and its UninstallInfo. The string
 * is split into the executable path and its trailing arguments, which are then merged with the
 * configured arguments according to the append mode. Environment variables start empty, and the
 * signature check comes from UninstallInfo.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using SignatureCheckInfo = Dalrotia.Spotlight.Bootstrapper.Engine.Configuration.SignatureCheckInfo;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation
{
    public class UninstallationContext : IUninstallationContext
    {
        public UninstallationContext(string uninstallString, UninstallInfo uninstallInfo)
        {
            Guard.NotNullOrEmpty(uninstallString, nameof(uninstallString));
            Guard.NotNull(uninstallInfo, nameof(uninstallInfo));

            ExtractArguments(uninstallString.Trim(), out var file, out var arguments);

            File = new System.IO.FileInfo(file);
            // With string arguments " /S" and configured "/quiet", Append gives "/S /quiet" and
            // Prepend gives "/quiet /S"; any other mode keeps only "/quiet".
            Arguments = uninstallInfo.ArgumentsMode == UninstallInfo.ArgumentsAppendMode.Append ? (arguments + " " + uninstallInfo.Arguments).Trim() : uninstallInfo.ArgumentsMode == UninstallInfo.ArgumentsAppendMode.Prepend ? (uninstallInfo.Arguments + " " + arguments).Trim() : uninstallInfo.Arguments;
            UninstallInfo = uninstallInfo;
        }

        public System.IO.FileInfo File { get; }

        public string Arguments { get; }

        public UninstallInfo UninstallInfo { get; }

        public Dictionary<string, string> EnvironmentVariables { get; } = new Dictionary<string, string>();

        public SignatureCheckInfo SignatureCheck => UninstallInfo.SignatureCheckInfo;

        private static void ExtractArguments(string uninstallString, out string fileName, out string arguments)
        {
            var endOfFileName = ".exe" + (uninstallString.StartsWith("\"") ? "\"" : string.Empty);
            // The first occurrence of the marker is used, and a string without it throws
            // ArgumentException.
            var endOfFileNameIndex = uninstallString.IndexOf(endOfFileName, StringComparison.CurrentCulture);
            if (endOfFileNameIndex < 0)
            {
                throw new ArgumentException("Invalid uninstall string: " + uninstallString + ". Executable should be an .exe file", nameof(uninstallString));
            }

            arguments = uninstallString.Remove(0, endOfFileNameIndex + endOfFileName.Length);
            fileName = uninstallString.Substring(0, endOfFileNameIndex + endOfFileName.Length).Trim(new [] { '\"' });
        }
    }
}
