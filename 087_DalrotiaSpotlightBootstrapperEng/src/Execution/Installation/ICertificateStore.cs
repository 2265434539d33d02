using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	/// <summary>
	/// Contains all required methods to work with X509 certificates.
	/// </summary>
	public interface ICertificateStore : IDisposable
	{
		/// <summary>
		/// Adds an X509 certificate in the list of certificates.
		/// </summary>
		/// <param name="certificate">Certificate to add to store.</param>
		void Add(X509Certificate2 certificate);

		/// <summary>
		/// Returns an enumeration of valid certificates.
		/// </summary>
		/// <param name="certificate"><see cref="X509Certificate"/> to search in the list.</param>
		/// <returns>An enumeration of valid certificates.</returns>
		IEnumerable<X509Certificate2> Find(X509Certificate2 certificate);
	}
}
