using System.Linq;
using System.Runtime.Serialization;
using System.ServiceProcess;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Data sent to the tray program at start-up, telling it which executable and arguments to use
    /// and which session it runs in.
    /// </summary>
    [DataContract]
    public class SystrayStartMessageData
    {
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string CommandLineParameters { get; set; }

        /// <summary>
        /// The Session ID of the user session systray.exe belongs to.
        /// Will usually be greater than 0, in a multi user environment,
        /// and might be > 0 for a single user session (because we switched
        /// from logon screen to normal user session).
        /// </summary>
        [DataMember]
        public int SessionId { get; set; }
    }
}
