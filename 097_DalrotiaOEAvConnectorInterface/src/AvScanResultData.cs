using System.Runtime.Serialization;

namespace Dalrotia.OE.AvConnector.Interface
{
	/// <summary>
	/// The data for Dalrotia scan result.
	/// </summary>
	[DataContract]
	public class AvScanResultData : System.ICloneable
	{
		/// <summary>
		/// Default constructor for json serialization
		/// </summary>
		public AvScanResultData()
		{
		}

		/// <summary>
		/// Argument order is files, folders, malware, errors; the counts are stored unchecked,
		/// including negatives.
		/// </summary>
		public AvScanResultData(int files, int folders, int malware, int errors)
		{
			Files = files;
			Folders = folders;
			Malware = malware;
			Errors = errors;
		}

		/// <summary>
		/// Number of scanned files..
		/// </summary>
		[DataMember(Name = "nf")]
		public int Files { get; set; }

		/// <summary>
		/// Number of folders.
		/// </summary>
		[DataMember(Name = "nd")]
		public int Folders { get; set; }

		/// <summary>
		/// Number of viruses deteted/
		/// </summary>
		[DataMember(Name = "nm")]
		public int Malware { get; set; }

		/// <summary>
		/// Number of errors.
		/// </summary>
		[DataMember(Name = "nw")]
		public int Errors { get; set; }

		/// <summary>
		/// Clones the current object.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Keep in step with the constructor's argument order or counts get swapped.
			return new AvScanResultData(Files, Folders, Malware, Errors);
		}
	}
}
