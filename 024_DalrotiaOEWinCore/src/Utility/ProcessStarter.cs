namespace Dalrotia.OE.WinCore.Utility
{
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Diagnostics;
    using System.ComponentModel.Composition;
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// Provides the capability to start a process in the current session or in the user session.
    /// </summary>
    [Export(typeof(IProcessStarter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ProcessStarter : IProcessStarter
    {
        /// <summary>
        /// Starts a process that has string arguments in the current system session.
        /// </summary>
        /// <param name="fileName">The process executable file name.</param>
        /// <param name="arguments">The arguments for the process.</param>
        /// <returns>
        /// An instance of an IProcess implementation.
        /// </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public IProcess Start(string fileName, string arguments)
        {
            // Arguments are passed unparsed; a null fileName fails at start, not here.
            var process = new ProcessWrapper {StartInfo = {FileName = fileName, Arguments = arguments}};

            process.Start();

            return process;
        }

        /// <summary>
        /// Starts a process that has a process start info structure in the current system session.
        /// </summary>
        /// <param name="startInfo"> The process start info structure.</param>
        /// <returns>
        /// An instance of an IProcess implementation.
        /// </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public IProcess Start(ProcessStartInfo startInfo)
        {
            // Raising events is off, so Exited is not raised for processes started this way.
            return Start(startInfo, false);
        }

        /// <summary>
        /// Starts a process that has a process start info structure in the current system session.
        /// </summary>
        /// <param name="startInfo"> The process start info structure.</param>
        /// <param name="enableRaisingEvents">if set to <c>true</c> [enable raising events].</param>
        /// <returns>
        /// An instance of an IProcess implementation.
        /// </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public IProcess Start(ProcessStartInfo startInfo, bool enableRaisingEvents)
        {
            var process = new ProcessWrapper { StartInfo = startInfo, EnableRaisingEvents = enableRaisingEvents };

            process.Start();

            return process;
        }

        /// <summary>
        /// Starts a process in the user session.
        /// </summary>
        /// <param name="fileName">The process executable file name.</param>
        /// <param name="arguments">The arguments for the process.</param>
        /// <returns>
        /// An instance of an IProcess implementation.
        /// </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public IProcess StartInUserSession(string fileName, string arguments)
        {
            // Checked up front to throw a clear error instead of a plain false from the native
            // launch.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File does not exist!", fileName);
            }

            ulong receivedProcessId = 0;
            // Returns null rather than throwing when the launch fails.
            if (ProcessUtils.RunProcessInUserSession(fileName, arguments, ref receivedProcessId))
            {
                // The id is narrowed to int; if the process has already exited, GetProcessById
                // throws.
                return new ProcessWrapper(Process.GetProcessById((int)receivedProcessId));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Starts the file in the given session through the debug-mode launch; throws if the file
        /// is missing and returns null when the launch fails.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public IProcess DebugInUserSession(string fileName, string arguments, int sessionId)
        {
             if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File does not exist!", fileName);
            }

            ulong receivedProcessId = 0;
            // The true flag is always passed, so every launch through this method uses that mode.
            if (ProcessUtils.RunProcessInUserSessionInDebugMode(fileName,arguments,sessionId, true, ref receivedProcessId))
            {
                return new ProcessWrapper(Process.GetProcessById((int)receivedProcessId));
            }
            else
            {
                return null;
            }
        }
    }
}
