// The client end of the Optimizer's pipes (declared nowhere in the Optimizer; PrivacyPal 053 holds its own).
// It speaks 033's HostPipeServiceBase framing: the host greets with "0#<DefaultResponse with token>", then each
// request line is "<id>#<envelope>" and its answer comes back as "<id>#<envelope>".
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Infrastructure.Communication.Pipes
{
    public abstract class ClientPipeService : ServiceCommunicationBase, IDisposable
    {
        /// <summary>
        /// Milliseconds to wait for the host to accept the connection.
        /// </summary>
        private const int ConnectionTimeout = 15000;
        private NamedPipeClientStream _stream;
        private StreamReader _reader;
        private bool _connected;
        /// <summary>
        /// The token from the greeting, attached to every request until the next Connect.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Incremented before each request, so ids start at 1 while the greeting uses 0; Connect
        /// does not reset it.
        /// </summary>
        private int _packetId;

        protected string PipeName { get; set; }

        /// <summary>
        /// Must set PipeName; a null or empty name makes Connect return ConnectionError without
        /// opening anything.
        /// </summary>
        protected abstract void GetNewConnectionPipeName();

        protected bool IsConnected()
        {
            // The _connected flag alone is not enough, because the host can close the pipe on its
            // own.
            lock (this) return _connected && _stream != null && _stream.IsConnected;
        }

        public void Disconnect()
        {
            lock (this)
            {
                Log.Spam(LogModule.PipeClient, "Disconnect " + PipeName);
                _connected = false;
                _reader?.Dispose();
                _stream?.Dispose();
                _reader = null;
                _stream = null;
            }
        }

        /// <summary>Opens the pipe and reads the host's greeting; its token goes with every later request.</summary>
        protected DefaultResponse Connect()
        {
            lock (this)
            {
                // Called on every connect, so the pipe name may change between connections.
                GetNewConnectionPipeName();
                if (string.IsNullOrEmpty(PipeName))
                    return new DefaultResponse { Response = EResponse.ConnectionError };
                string greeting = null;
                try
                {
                    _stream = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
                    _stream.Connect(ConnectionTimeout);
                    // UTF-8 without a byte order mark, so the first line is read without a stray
                    // prefix.
                    _reader = new StreamReader(_stream, new UTF8Encoding(false));
                    // The greeting's id is not needed and is discarded.
                    greeting = MessageCoordinator.ParseMessage(_reader.ReadLine(), out _);
                }
                catch (System.Exception ex)
                {
                    Log.Error(LogModule.PipeClient, "Streamer Connect: " + ex.Message);
                }
                var response = greeting.CreateResponse<DefaultResponse>();
                // Only a parsed response of Success counts as connected; anything else disposes
                // whatever was opened.
                _connected = response.Response == EResponse.Success;
                if (_connected) _accessToken = response.Token;
                else Disconnect();
                return response;
            }
        }

        protected virtual string SendRequest(Message args, MethodBase mi)
        {
            // Set before the lock and the connection check, so args carries the method name even
            // when nothing is sent.
            args.Method = mi.Name;
            lock (this)
            {
                // An empty string means not connected; this method never reconnects.
                if (!IsConnected()) return string.Empty;
                args.Token = _accessToken;
                // The third request after start sends id "3".
                var id = (++_packetId).ToString();
                try
                {
                    var data = Encoding.UTF8.GetBytes(MessageCoordinator.AssembleResponse(args.CreateXml(), id));
                    _stream.Write(data, 0, data.Length);
                    _stream.Flush();
                    string line, answerId;
                    // Skips answers to other ids and stops when the ids match or the pipe is no
                    // longer connected, in which case the last parsed line is returned.
                    do
                    {
                        line = MessageCoordinator.ParseMessage(_reader.ReadLine(), out answerId);
                    } while (answerId != id && _stream.IsConnected);
                    return line;
                }
                catch (System.Exception ex)
                {
                    // Any failure ends the connection, and Connect must run again before the next
                    // request can be sent.
                    Log.Error(LogModule.PipeClient, "SendMessage " + PipeName + ": " + ex.Message);
                    Disconnect();
                    return string.Empty;
                }
            }
        }

        public void Dispose() => Disconnect();
    }

    public static class PipeServiceHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool WaitNamedPipe(string name, uint timeout);

        /// <summary>Whether a host serves the pipe (on Unix the pipe is a socket file in the temp folder).</summary>
        public static bool PipeExists(string pipeName, uint timeout)
        {
            // On Unix, .NET implements a named pipe as a socket file in the temp folder with the
            // CoreFxPipe_ prefix, so checking for that file stands in for waiting.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return File.Exists(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName));
            // WaitNamedPipe waits up to timeout milliseconds for an instance of the pipe, and is
            // false when none exists or the time runs out.
            return WaitNamedPipe(@"\\.\pipe\" + pipeName, timeout);
        }
    }
}

namespace Dalrotia.Optimizer.Core.Common.CoreLibraryBootLoadClient { }
namespace Dalrotia.Optimizer.Core.Common.Library.Common { }
