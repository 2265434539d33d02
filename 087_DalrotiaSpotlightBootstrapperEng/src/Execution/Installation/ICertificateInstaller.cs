using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	/// <summary>
	/// Installs X509 certificates.
	/// </summary>
	public interface ICertificateInstaller
	{
		/// <summary>
		/// Adds an X509 certificate in the list of certificates of the specified <paramref name="storeName"/>.
		/// </summary>
		/// <param name="certificate">The X509 certificate to add.</param>
		/// <param name="storeName">The name of the store from where to get the certificates.</param>
		void EnsureInstalled(X509Certificate2 certificate, StoreName storeName);
	}
}
