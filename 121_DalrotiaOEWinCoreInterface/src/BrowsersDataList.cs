using System.Runtime.Serialization;
using Dalrotia.Acp.Resources.ConnectServices;

namespace Dalrotia.OE.WinCore.Interface
{
	/// <summary>
	/// List container for the current browsers installed on the machine
	/// </summary>
	[DataContract]
	public class BrowsersDataList
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public BrowsersDataList()
		{
			// Starts with an empty list so callers can add to Browsers without a null check.
			this.Browsers = new System.Collections.Generic.List<BrowserData>();
		}

		/// <summary>
		/// Constructor setting the browsers
		/// </summary>
		public BrowsersDataList(System.Collections.Generic.List<BrowserData> browsers)
		{
			// The given list is stored as passed, so a null argument leaves Browsers null.
			this.Browsers = browsers;
		}

		///<summary>
		///List of currently installed browsers
		///</summary>
		[DataMember(Name = "browsers")]
		public System.Collections.Generic.List<BrowserData> Browsers { get; set; }
	}
}
