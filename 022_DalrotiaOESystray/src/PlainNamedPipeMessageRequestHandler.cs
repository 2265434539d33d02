namespace Dalrotia.OE.Systray
{
    using System.IO.Pipes;
    using System.Runtime.InteropServices;
    using System.Security.AccessControl;
    using System.Threading;

    using Dalrotia.OE.WinCore;

    /// <summary>
    /// A very simple implementation for handling one request at a time.
    /// Initiates a request from user side Systray to Service Host side CommunicatorService.
    /// </summary>
    public class PlainNamedPipeMessageRequestHandler
    {
        /// <summary>
        /// Requests the specified pipe name.
        /// </summary>
        /// <param name="pipeName">Name of the pipe.</param>
        /// <param name="message">The message.</param>
        /// <returns>A serialized message response (as plain text preferably)</returns>
        public string Request(string pipeName, string message)
        {
            using (var pipeClient = new NamedPipeClientStream(pipeName))
            {
                // A zero timeout makes WaitNamedPipe return at once. The loop polls every 100 ms
                // and has no upper bound, so it blocks until the host creates the pipe.
                while (!NativeMethods.WaitNamedPipe(@"\\.\pipe\" + pipeName, 0))
                {
                    Thread.Sleep(100);
                }

                // Connect without a timeout waits as long as it takes; the check above only shows
                // that the pipe exists.
                pipeClient.Connect();

                pipeClient.WriteText(message);

                // One request and one reply per connection; the pipe is closed when the using
                // block ends.
                return pipeClient.ReadText();
            }
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern bool WaitNamedPipe(string lpNamedPipeName, uint nTimeOut);
        }
    }
}
