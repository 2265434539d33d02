using System;

namespace Dalrotia.Connect.Installer.Utility {
	public interface IElevatedCopyClient {
		/// <summary>
		/// Gets or sets the timeout.
		/// </summary>
		/// <value>The timeout.</value>
		TimeSpan Timeout { get; set; }
		
		/// <summary>
		/// Synchronous; Timeout limits how long a copy may take.
		/// </summary>
		void Copy(string sourcePath, string destinationPath);
	}
}
