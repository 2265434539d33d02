using System.Runtime.Serialization;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Acp
{
	/// <summary>
	/// An class used by the Windows processes manager. Encapsulates data used for creating a new process.
	/// </summary>
	[DataContract(Name = "windows-processes")]
	public class WindowsProcesses
	{
		/// <summary>
		/// The file path of the process
		/// </summary>
		[DataMember(Name = "file_path")]
		public string FilePath { get; set; }

		/// <summary>
		/// The startup arguments of this process
		/// </summary>
		[DataMember(Name = "arguments")]
		public string Arguments { get; set; }
	}
}
