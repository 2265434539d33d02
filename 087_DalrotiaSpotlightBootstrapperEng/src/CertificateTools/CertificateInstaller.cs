/*
 * Installs a certificate into a LocalMachine store at most once per instance. A thumbprint cache
 * skips repeat calls. Otherwise the store is opened through the factory and searched, and the
 * certificate is added only when no match is found. Either way, the certificate is then cached.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools
{
	[ExportEx(typeof(ICertificateInstaller))]
	public class CertificateInstaller : ICertificateInstaller
	{
		private readonly ICertificateStoreFactory _certificateStoreFactory;
		private readonly ILogger _logger = LoggerFactory.GetLogger<CertificateInstaller>();
		/// <summary>
		/// Certificates already handled by this instance, whether added here or found already
		/// present. Lookups match by thumbprint alone, not by store name, so a thumbprint handled
		/// for one store is skipped for every other store.
		/// </summary>
		private readonly List<X509Certificate2> _installedCertificates = new List<X509Certificate2>();

		public CertificateInstaller(ICertificateStoreFactory certificateStoreFactory)
		{
			_certificateStoreFactory = certificateStoreFactory;
		}

		public void EnsureInstalled(X509Certificate2 certificate, StoreName storeName)
		{
			if (_installedCertificates.Any(installedCertificate => installedCertificate.Thumbprint == certificate.Thumbprint))
			{
				// The certificate has been installed already. Don't do anything, but keep the certificate in the collection.
				return;
			}

			using (var store = _certificateStoreFactory.Create(StoreLocation.LocalMachine, storeName))
			{
				if (!store.Find(certificate).Any())
				{
					var hasSubject = certificate.TryGetSubject(out var subject);
					_logger.Info($"Installing certificate {(hasSubject ? $"{subject} " : String.Empty)}to {storeName }...");

					store.Add(certificate);
				}

				_installedCertificates.Add(certificate);
			}
		}
	}
}
