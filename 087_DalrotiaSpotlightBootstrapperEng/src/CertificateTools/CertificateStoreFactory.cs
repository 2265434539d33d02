/*
 * Builds a CertificateStore and opens it before returning it, so the caller gets a usable store
 * that it must dispose.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using System.Security.Cryptography.X509Certificates;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools
{
	[ExportEx(typeof(ICertificateStoreFactory))]
	public class CertificateStoreFactory : ICertificateStoreFactory
	{
		public ICertificateStore Create(StoreLocation storeLocation, StoreName storeName)
		{
			var store = new CertificateStore(storeLocation, storeName);
			// OpenExistingOnly makes the open fail instead of creating a store that does not exist
			// yet.
			store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
			return store;
		}
	}
}
