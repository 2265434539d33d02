using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// The contract name "windows-processes" replaces the class name in the serialized form.
    /// </summary>
    [DataContract(Name = "windows-processes")]
    public class WindowsProcess
    {
        /// <summary>
        /// The file path that will be used to start the process
        /// </summary>
        [DataMember(Name = "file_path")]
        public string FilePath { get; set; }

        /// <summary>
        /// The arguments used to start the process
        /// </summary>
        [DataMember(Name = "arguments")]
        public string Arguments { get; set; }
    }
}
