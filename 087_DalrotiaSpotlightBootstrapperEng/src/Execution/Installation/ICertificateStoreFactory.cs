using System.Security.Cryptography.X509Certificates;


namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	/// <summary>
	/// Provides <see cref="ICertificateStore"/> instances.
	/// </summary>
	public interface ICertificateStoreFactory
	{
		/// <summary>
		/// Creates a new instance of the certificate store.
		/// </summary>
		/// <param name="storeLocation">Specifies the location for the new <see cref="X509Store"/> instance.</param>
		/// <param name="storeName">Specifies the name for the <see cref="X509Store"/> instance.</param>
		/// <returns>New instance of <paramref name="storeLocation"/>.</returns>
		ICertificateStore Create(StoreLocation storeLocation, StoreName storeName);
	}
}
