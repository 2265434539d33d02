using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Represents a command to start a process / file in the state context of user
    /// </summary>
    public class ExecuteInUserContextCommand
    {
        /// <summary>
        /// Initializes a new instance of ExecuteInUserContextCommand
        /// </summary>
        /// <param name="path">Path of the process to start</param>
        /// <param name="arguments">Argument list for the process</param>
        public ExecuteInUserContextCommand(string path, string arguments)
        {
            // Path and Arguments are stored as given; the arguments stay one string and are not
            // split into a list here.
            Path = path;
            Arguments = arguments;
        }

        /// <summary>
        /// DataMember is applied but the class carries no DataContract attribute.
        /// </summary>
        [DataMember]
        public string Path { get; set; }
        [DataMember]
        public string Arguments { get; set; }
    }
}
