/*
 * Sends one text message to a named pipe server and returns its one-line reply, or an error text
 * when connecting or sending fails. SendMessage connects with a 10 second limit. On OS major
 * versions below 6 it first writes a JSON object naming this process and a new event handle, then
 * it writes the message and waits up to 16 seconds for a line.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.Launcher
{
    public class LauncherNamedPipeClient : ISimpleNamedPipeClient
    {
        private EventWaitHandle _handle;

        /// <summary>
        /// Runs ReadLine on a task and waits up to timeout milliseconds; on timeout the token is
        /// cancelled and the current value of ret, which starts empty, is returned.
        /// </summary>
        private string ReadLineTimeout(StreamReader reader, int timeout)
        {
            string ret = string.Empty;
            var tokenSource = new CancellationTokenSource();
            Task task = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                ret = reader.ReadLine();
            }, tokenSource.Token);
            if (!task.Wait(timeout))
                tokenSource.Cancel();
            
            return ret;
        }

        /// <summary>
        /// Never throws to the caller: a connect timeout or any other exception is logged and
        /// returned as a message text, so a returned string can be either a reply or an error text.
        /// </summary>
        public string SendMessage(string pipeNamem, string message)
        {
            try
            {
                var pipeStream = new NamedPipeClientStream(pipeNamem);
                pipeStream.Connect(10000);
                // Test if we connected to the pipe 
                if (!pipeStream.IsConnected)
                {
                    Log.Warning(LogModule.General, "Unable to connect to pipe: Not connected");
                    return
                      "Message could not be send (could not connect to pipe): Not connected";
                }
                var pipeStreamWriter = new StreamWriter(pipeStream);
                var pipeStreamReader = new StreamReader(pipeStream);

                try
                {
                    // We need need the authentication on XP!
                    InitXPAuthentication(pipeStreamWriter);
                    pipeStreamWriter.Write(message);
                    pipeStreamWriter.Flush();
                    // Read a response from the pipe 
                    return ReadLineTimeout(pipeStreamReader, 16000);
                }
                finally
                {
                    // The pipe is closed and any event handle is released even when writing or
                    // reading throws.
                    pipeStream.Close();
                    DeinitXPAuthentication();
                }
            }
            catch (TimeoutException e)
            {
                Log.Warning(LogModule.General, "Unable to connect to pipe: " + e.Message);
                return string.Format("Message could not be send (could not connect to pipe): {0}", e.Message);
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.General, "Unable to send message: " + e.Message);
                return string.Format("Message could not be send: {0}", e.Message);
            }
        }

        /// <summary>
        /// Two-step lookup: reads the MasterKey value naming a subkey of HKLM, then reads the value
        /// named by pipe under that subkey; returns an empty string when MasterKey is missing or
        /// empty.
        /// </summary>
        public string GetPipeName(string pipe)
        {
            string pipeName = "";

            var keyLocation = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + @"SOFTWARE\" + @"X-AVCSD\" + @"Launcher", "MasterKey", "");
            Log.Spam(LogModule.License, "location: " + keyLocation);
            if (!string.IsNullOrEmpty(keyLocation))
                pipeName = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + keyLocation, pipe, "");

            Log.Spam(LogModule.License, "pipe: " + pipeName);
            return pipeName;
        }

        /// <summary>
        /// Only checks that a process named Dalrotia.ServiceHost is running, not that its pipe
        /// accepts connections.
        /// </summary>
        public bool IsPipeAvailable()
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension("Dalrotia.ServiceHost.exe")).Length > 0;
        }

        /// <summary>
        /// Acts only on OS major versions below 6: a new GUID makes the event name unique, and the
        /// event's raw handle value is written as decimal text with the process id, e.g.
        /// {"ProcessId":1234,"Handle":568}, directly before the message.
        /// </summary>
        private void InitXPAuthentication(StreamWriter pipeStreamWriter)
        {
            if (Environment.OSVersion.Version.Major >= 6)
                return;
            
            var guid = Guid.NewGuid();
            var eventName = "WCF" + guid.ToString();
            
            // _handle is kept until DeinitXPAuthentication so the event stays open for the whole
            // exchange.
            _handle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
            
            var handle = _handle.SafeWaitHandle.DangerousGetHandle().ToString();
            var pId = Process.GetCurrentProcess().Id;
            
            var jJson = "{\"ProcessId\":" + pId + ",\"Handle\":" + handle + "}";
            Log.Spam(LogModule.General, "json " + jJson);
            
            pipeStreamWriter.Write(jJson);
            pipeStreamWriter.Flush();
        }

        private void DeinitXPAuthentication()
        {
            if (_handle != null)
            {
                _handle.Dispose();
                _handle = null;
            }
        }
    }
}
