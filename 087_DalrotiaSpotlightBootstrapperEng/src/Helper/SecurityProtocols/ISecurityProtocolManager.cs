using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper.SecurityProtocols
{
	/// <summary>
	/// Provides methods to manipulate <see cref="SecurityProtocol"/>.
	/// </summary>
	public interface ISecurityProtocolManager
	{
		/// <summary>
		/// Gets a sorted enumeration of the currently available security protocols, sorted by tier.
		/// </summary>
		IEnumerable<SecurityProtocol> AvailableProtocols { get; }

		/// <summary>
		/// Tries to enforce the highest security protocol possible, when skipped in favour of a lower one.
		/// </summary>
		/// <returns>The active collection of all currently supported <c>SSL/TLS</c> protocols.</returns>
		SecurityProtocol[] TryEnforceTls12OrHigherSupport();
	}
}
