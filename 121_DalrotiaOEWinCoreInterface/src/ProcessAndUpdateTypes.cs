// Small types of this assembly that its callers use and the first commit lacks.
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>A started process as the process starter hands it out.</summary>
    public interface IProcess
    {
        /// <summary>
        /// These members have the same names as members of System.Diagnostics.Process.
        /// ProcessExistsForUser, which takes a process name and a WindowsIdentity, is added on top
        /// of them.
        /// </summary>
        int Id { get; }
        IntPtr Handle { get; }
        bool EnableRaisingEvents { get; set; }
        int ExitCode { get; }
        DateTime StartTime { get; }
        DateTime ExitTime { get; }
        /// <summary>
        /// Both get and set are available, so StartInfo can be replaced before Start is called.
        /// </summary>
        ProcessStartInfo StartInfo { get; set; }
        event EventHandler Exited;
        bool Start();
        bool ProcessExistsForUser(string processName, WindowsIdentity identity);
    }

    public class SessionChangedEventArgs : EventArgs
    {
        public SessionChangedEventArgs(Session userSession)
        {
            // The session is set only here. The private setter keeps it fixed for every handler.
            UserSession = userSession;
        }

        public Session UserSession { get; private set; }
    }

    /// <summary>What to do when an installer exits with the given code.</summary>
    [DataContract]
    public class ReturnCodeAction
    {
        /// <summary>
        /// Code is a string, so an installer exit code must be turned into text before it is
        /// compared with Code.
        /// </summary>
        public ReturnCodeAction(string code, ReturnCodeActionEnum action)
        {
            Code = code;
            Action = action;
        }

        /// <summary>
        /// The JSON key is "value", not "code". A payload that uses "code" leaves Code null.
        /// </summary>
        [DataMember(Name = "value")]
        public string Code { get; set; }

        [DataMember(Name = "action")]
        public ReturnCodeActionEnum Action { get; set; }
    }

    [DataContract]
    public class ManifestCheckUpdateMessagePayload
    {
        /// <summary>
        /// Four plain strings. Any one the sender omits is null.
        /// </summary>
        [DataMember(Name = "downloadSource")]
        public string DownloadSource { get; set; }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "manifestChecksum")]
        public string ManifestChecksum { get; set; }

        [DataMember(Name = "partnerId")]
        public string PartnerId { get; set; }
    }

    public class DownloadIconFileArgs : EventArgs
    {
        /// <summary>
        /// Both values are fixed at construction through private setters.
        /// </summary>
        public DownloadIconFileArgs(string fileName, string serviceIdentifier)
        {
            FileName = fileName;
            ServiceIdentifier = serviceIdentifier;
        }

        public string FileName { get; private set; }

        public string ServiceIdentifier { get; private set; }
    }
}
