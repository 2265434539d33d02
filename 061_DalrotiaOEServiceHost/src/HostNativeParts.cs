// Two parts of the service host's start and AV install that the first commit calls but lacks.
using System;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.OE.WinCore.Interface.Utility;

namespace Dalrotia.OE.WinCore
{
    /// <summary>Identifies the process on the other end of an accepted ACP pipe connection.</summary>
    public class NamedPipeAuthTokenExtractor : INamedPipeAuthTokenExtractor
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetNamedPipeClientProcessId(IntPtr pipe, out uint clientProcessId);

        public NamedPipeAuthenticationToken Extract(PipeStream pipeStream)
        {
            try
            {
                uint processId;
                return GetNamedPipeClientProcessId(pipeStream.SafePipeHandle.DangerousGetHandle(), out processId)
                    ? new NamedPipeAuthenticationToken { ProcessId = (int)processId }
                    : null;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // No Windows pipe API on this system: the client can't be identified.
                return null;
            }
        }
    }
}

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>Writes the AV setup's Setup.inf, which points the setup at the licence key file.</summary>
    public class AvSetupInfWriter
    {
        private readonly ILockedIniFile iniFile;

        public AvSetupInfWriter(ILockedIniFile iniFile)
        {
            this.iniFile = iniFile;
        }

        public string SetupInfFilePath => iniFile.Path;

        public void CreateSetupInfFile(string licenseKeyPath)
        {
            iniFile.AddOrOverWrite("SETUP", "KeyFile", licenseKeyPath);
        }
    }
}
