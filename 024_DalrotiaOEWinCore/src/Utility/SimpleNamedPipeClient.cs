/*
 * Sends one line of text over a local named pipe and returns the single line the server answers
 * with, closing the pipe after each exchange.
 */
using System.IO;
using System.IO.Pipes;

namespace Dalrotia.OE.WinCore.Utility
{
    public class SimpleNamedPipeClient
    {
        private readonly string pipeName;

        public SimpleNamedPipeClient(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public string SendMessage(string message)
        {
            var pipeClient = new NamedPipeClientStream(pipeName);
            // Waits up to 10 seconds for the server and throws TimeoutException if none accepts.
            pipeClient.Connect(10000);
            var writer = new StreamWriter(pipeClient);
            var reader = new StreamReader(pipeClient);

            try
            {
                return SendMessage(message, writer, reader);
            }
            finally
            {
                pipeClient.Close();
            }
        }

        private string SendMessage(string data, StreamWriter streamWriter, StreamReader streamReader)
        {
            streamWriter.WriteLine(data);
            // Flushing pushes the line to the server before ReadLine blocks waiting for the reply.
            streamWriter.Flush();
            return streamReader.ReadLine();
        }
    }
}
