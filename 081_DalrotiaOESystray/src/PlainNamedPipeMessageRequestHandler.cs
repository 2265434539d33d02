/*
 * Sends one text message to a local named pipe and returns the single reply message. Request waits
 * for the pipe, connects, writes, then blocks reading, and the client stream is disposed whether
 * it returns or throws.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using Dalrotia.Acp.Extensions;

namespace Dalrotia.OE.Systray
{
    public class PlainNamedPipeMessageRequestHandler
    {
        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern bool WaitNamedPipe(string lpNamedPipeName, uint nTimeOut);
        }

        public string Request(string pipeName, string message)
        {
            using (NamedPipeClientStream namedPipeClientStream = new NamedPipeClientStream(pipeName))
            {
                // Polls every 100 ms until the server exposes the pipe, so Connect below does not
                // start before it exists.
                while (!NativeMethods.WaitNamedPipe(@"\\.\pipe\" + pipeName, 0))
                {
                    Thread.Sleep(100);
                }

                namedPipeClientStream.Connect();
                // ReadMode can only be set on a connected pipe, so this has to follow Connect.
                namedPipeClientStream.ReadMode = PipeTransmissionMode.Message;

                namedPipeClientStream.WriteMessage(message);

                return namedPipeClientStream.ReadMessage();
            }
        }
    }
}
