// The client of the launcher's external named pipe (Core.Common.Library.NamedPipe), which the host's licence
// helper resolves and no Optimizer file declares; written from its calls.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Core.Common.Library.NamedPipe
{
    public interface ISimpleNamedPipeClient
    {
        string SendMessage(string pipeName, string message);
        string GetPipeName(string pipe);
        bool IsPipeAvailable(string pipeName);
    }

    /// <summary>Sends one message and reads one reply line (16 s at most); errors come back as text.</summary>
    public class LauncherNamedPipeClient : ISimpleNamedPipeClient
    {
        public string SendMessage(string pipeName, string message)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(pipeName))
                {
                    pipe.Connect(10000);
                    var writer = new StreamWriter(pipe);
                    writer.Write(message);
                    writer.Flush();
                    var read = Task.Run(() => new StreamReader(pipe).ReadLine());
                    return read.Wait(16000) ? read.Result : string.Empty;
                }
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.IPC, "Unable to send message: " + e.Message);
                return "Message could not be send: " + e.Message;
            }
        }

        /// <summary>The launcher keeps its pipe names under the key its MasterKey value names.</summary>
        public string GetPipeName(string pipe)
        {
            var keyLocation = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\X-AVCSD\Launcher", "MasterKey", "") as string;
            return string.IsNullOrEmpty(keyLocation) ? string.Empty : Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + keyLocation, pipe, "") as string ?? string.Empty;
        }

        /// <summary>The pipe is served while the launcher's service host runs.</summary>
        public bool IsPipeAvailable(string pipeName) => Process.GetProcessesByName("Dalrotia.ServiceHost").Length > 0;
    }
}
