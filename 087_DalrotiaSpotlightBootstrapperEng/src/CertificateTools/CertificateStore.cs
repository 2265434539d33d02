/*
 * Wraps an X509Store so callers can open it, look up a certificate by thumbprint, add one, and
 * close it on dispose.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools
{
	public sealed class CertificateStore : ICertificateStore
	{
		private readonly X509Store _x509Store;

		public CertificateStore(StoreLocation storeLocation, StoreName storeName)
		{
			_x509Store = new X509Store(storeName, storeLocation);
		}

		public void Open(OpenFlags openFlags)
		{
			_x509Store.Open(openFlags);
		}

		public IEnumerable<X509Certificate2> Find(X509Certificate2 certificate)
		{
			// With validOnly set to true, only certificates that pass validation are returned, so
			// an invalid copy already in the store is reported as absent.
			return _x509Store.Certificates
				.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, validOnly: true)
				.Cast<X509Certificate2>();
		}

		public void Add(X509Certificate2 certificate)
		{
			_x509Store.Add(certificate);
		}

		public void Dispose()
		{
			_x509Store?.Close();
		}
	}
}
