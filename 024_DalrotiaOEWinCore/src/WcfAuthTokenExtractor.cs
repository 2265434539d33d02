namespace Dalrotia.OE.WinCore
{
    using System;
    using System.ComponentModel.Composition;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Dalrotia.Acp.Endpoints.NamedPipe;
    using Dalrotia.OE.WinCore.Extensions;
    using Dalrotia.OE.WinCore.Interface;

    using NamedPipeAuthenticationToken = Dalrotia.Acp.Endpoints.NamedPipe.NamedPipeAuthenticationToken;
    /// <summary>
    /// Helper class for native named pipe processing.
    /// Code source here:
    /// http://stackoverflow.com/questions/11702266/named-pipes-client-process-id-c-sharp
    /// </summary>
    [Export(typeof(IWcfAuthTokenExtractor))]
    public class WcfAuthTokenExtractor : IWcfAuthTokenExtractor
    {
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Extracts the authorization token from a WCF message and operation channel.
        /// Acquires the process ID from which the call was performed.
        /// </summary>
        /// <param name="message">The underlying message that was sent to WCF.</param>
        /// <param name="channel">The operation channel the message was sent to.</param>
        /// <returns>The authorization token if this was able to be acquired.</returns>
        public NamedPipeAuthenticationToken Extract(System.ServiceModel.Channels.Message message, IClientChannel channel)
        {
            int processId;
            // A failed lookup yields null instead of an exception, so callers must treat null as
            // unauthenticated.
            if (this.TryGetClientProcessId(channel, out processId))
            {
                return new NamedPipeAuthenticationToken { ProcessId = processId };
            }

            return null;
        }

        /// <summary>
        /// Signature: bool GetNamedPipeClientProcessId(System.IntPtr Pipe, out uint ClientProcessId)
        /// </summary>
        /// <param name="channel">The channel from which we want to extract the process id.</param>
        /// <param name="processId">The extracted process id.</param>
        /// <returns><c>true</c> if we have managed to extract the process id, <c>false</c> otherwise.</returns>
        private bool TryGetClientProcessId(IClientChannel channel, out int processId)
        {
            try
            {
                // The cast throws when the channel has no IOutputSession. The catch below turns
                // that into a false result.
                var host = ((IOutputSession)channel.OutputSession);

                // All the reflected type names below are internal types of the assembly that
                // defines IClientChannel, so they are resolved against that assembly.
                var currentAssembly = typeof(IClientChannel).Assembly;

                object transportChannel;

                // The session type holding the transport channel differs between framework builds.
                // The property on the first type is tried, then the field on the second.
                if (!host.DynamicTryPropertyGet(out transportChannel, "Channel", "System.ServiceModel.Channels.TransportDuplexSessionChannel+ConnectionDuplexSession", currentAssembly))
                {
                    transportChannel = host.DynamicFieldGet("channel", "System.ServiceModel.Channels.FramingDuplexSessionChannel+ConnectionDuplexSession", currentAssembly);
                }

                uint temp;
                // This walks internal members from the transport channel down to the raw pipe
                // handle. Any renamed member or different connection wrapper throws, and the catch
                // turns that into a false result.
                if (NativeMethods.GetNamedPipeClientProcessId(
                    (IntPtr)
                        transportChannel.DynamicPropertyGet(
                        "Connection",
                        "System.ServiceModel.Channels.FramingDuplexSessionChannel",
                        currentAssembly)
                        .DynamicFieldGet(
                        "innerStream",
                        "System.ServiceModel.Channels.StreamConnection",
                            currentAssembly)
                            .DynamicPropertyGet(
                            "Connection",
                            "System.ServiceModel.Channels.ConnectionStream",
                            currentAssembly)
                        .DynamicPropertyGet(
                        "Connection",
                        "System.ServiceModel.Channels.BufferedConnection",
                        currentAssembly)
                        .DynamicFieldGet(
                        "pipe",
                        "System.ServiceModel.Channels.PipeConnection",
                        currentAssembly)
                        .DynamicFieldGet(
                        "handle",
                        "System.ServiceModel.Channels.PipeHandle",
                        currentAssembly),
                    out temp))
                {
                    // Windows process IDs fit in int, so this cast does not lose data in practice.
                    processId = (int)temp;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Reflection and cast failures are logged instead of rethrown, so one bad channel
                // does not break the call.
                this.logger.Value.Error(ex, "Cannot get the process ID from the client channel.");
            }

            // A failed native call reaches here without logging. The out value is 0 and must not
            // be used.
            processId = default(int);
            return false;
        }

        private static class NativeMethods
        {
            /// <summary>
            /// SetLastError keeps the Win32 error so it can be read with Marshal.GetLastWin32Error.
            /// </summary>
            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool GetNamedPipeClientProcessId(
                IntPtr pipeHandle,
                out uint clientProcessId);
        }
    }
}
