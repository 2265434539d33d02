/*
 * Exposes System.Environment and the runtime's OS architecture through an injectable object
 * registered as IEnvironment. Each member forwards straight to the framework call with no caching,
 * so every access reads a fresh value.
 */
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof (IEnvironment))]
    public class EnvironmentWrapper : IEnvironment
    {
        public string GetFolderPath(System.Environment.SpecialFolder specialFolder)
        {
            return System.Environment.GetFolderPath(specialFolder);
        }

        public bool Is64BitOperatingSystem => System.Environment.Is64BitOperatingSystem;
        /// <summary>
        /// Compares the operating system's architecture, which can differ from the architecture of
        /// the running process.
        /// </summary>
        public bool IsArm64OperatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64;
        public System.OperatingSystem OSVersion => System.Environment.OSVersion;
        public string SystemDirectory => System.Environment.SystemDirectory;
        public string ProgramFilesPath => System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
        /// <summary>
        /// A 32-bit process on a 64-bit OS gets the x86 folder from SpecialFolder.ProgramFiles, so
        /// it reads ProgramW6432 to reach the native folder. If that variable is unset, it falls
        /// back to the special folder, as every other case does.
        /// </summary>
        public string OsArchitectureDependentProgramFilesPath => System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess ? System.Environment.GetEnvironmentVariable("ProgramW6432") ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) : System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
        public string NewLine => System.Environment.NewLine;
        public string GetEnvironmentVariable(string variable) => System.Environment.GetEnvironmentVariable(variable);
        public string[] GetCommandLineArgs() => System.Environment.GetCommandLineArgs();
        public string ExpandEnvironmentVariables(string name) => System.Environment.ExpandEnvironmentVariables(name);
    }
}
