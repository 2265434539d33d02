/*
 * Sends one line of text to a named pipe on the local machine and returns the single line the
 * server writes back.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class SimpleNamedPipeClient : ISimpleNamedPipeClient
    {
        public string SendMessage(string pipeNamem, string message)
        {
            try
            {
                var pipeStream = new NamedPipeClientStream(pipeNamem);
                // Waits up to 10 seconds for the server; a timeout comes back as an error message
                // rather than an exception.
                pipeStream.Connect(10000);

                var sw = new StreamWriter(pipeStream);
                var sr = new StreamReader(pipeStream);
                try
                {
                    sw.WriteLine(message);
                    sw.Flush();
                    // ReadLine returns null if the server closes the pipe without replying.
                    var response = sr.ReadLine();
                    return response;
                }
                finally
                {
                    pipeStream.Close();
                }
            }
            catch (TimeoutException e)
            {
                return string.Format("Message could not be send (could not connect to pipe): {0}", e.Message);
            }
            catch (InvalidOperationException e)
            {
                return string.Format("Message could not be send: {0}", e.Message);
            }
        }


    }
}
