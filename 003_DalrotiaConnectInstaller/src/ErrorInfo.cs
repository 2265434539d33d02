/*
 * Holds an error message and a numeric code as plain settable properties.
 */
namespace Dalrotia.Connect.Installer
{
	public class ErrorInfo
	{
		public ErrorInfo()
		{
		}

		public string Message {
			get;
			set;
		}

		public int Code { 
			get;  
			set; 
		}
	}
}
