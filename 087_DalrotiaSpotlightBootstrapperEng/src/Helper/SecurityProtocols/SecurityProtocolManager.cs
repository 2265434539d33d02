/*
 * Turns on TLS 1.2 and 1.3 in the process-wide ServicePointManager setting, through
 * IServicePointManager, and reports which of them are active. TryEnforceTls12OrHigherSupport must
 * be called first, because AvailableProtocols throws until it has run. When assigning the flags
 * throws, the code drops the last protocol and tries again, so it ends with the longest accepted
 * prefix of the list or with an empty array. Reading compares the current flags against both
 * checked protocols, not against what was enforced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper.SecurityProtocols
{
	/// <summary>
	/// SecurityProtocolManager helps to ensure that the secure communication is enforced
	/// </summary>
	[ExportEx(typeof(ISecurityProtocolManager), IfAlreadyExported.AppendNotKeyed)]
	public sealed class SecurityProtocolManager : ISecurityProtocolManager
	{
		/// <summary>
		/// Order matters: the fallback removes entries from the end, so Tls13 is dropped before
		/// Tls12.
		/// </summary>
		private readonly SecurityProtocol[] _checkedProtocols =
		{
			SecurityProtocol.Tls12,
			SecurityProtocol.Tls13
		};

		private readonly IServicePointManager _servicePointManager;
		private readonly ILogger _logger;

		/// <summary>
		/// Stays null until enforcement has run, and only that null check is read. An empty array
		/// from a total failure still counts as having been called.
		/// </summary>
		private SecurityProtocol[] _enforcedProtocols;

		public SecurityProtocolManager(IServicePointManager servicePointManager, ILogger<SecurityProtocolManager> logger)
		{
			_servicePointManager = servicePointManager;
			_logger = logger;
		}

		public IEnumerable<SecurityProtocol> AvailableProtocols
		{
			get
			{
				if (_enforcedProtocols == null)
				{
					throw new InvalidOperationException(
						"Cannot get available security protocols: nothing has been enforced yet. " +
						"Please call TryEnforceTls12OrHigherSupport first.");
				}

				return TryGetSecurityProtocols();
			}
		}

		public SecurityProtocol[] TryEnforceTls12OrHigherSupport()
		{
			// Example: if setting Tls12|Tls13 throws, it retries with Tls12 alone. If that also
			// throws, Count is 1 and an empty array is returned without another warning.
			return _enforcedProtocols = TrySetSecurityProtocols(_checkedProtocols);
		}

		private SecurityProtocol[] TrySetSecurityProtocols(IEnumerable<SecurityProtocol> protocolsToEnforce)
		{
			var protocols = new SecurityProtocolCollection(protocolsToEnforce);
			var protocolsPrintable = protocols.ToString();

			try
			{
				_logger.Debug($"Trying to enable {protocolsPrintable} support");

				// The flags of all listed protocols are OR-ed together and assigned in one step,
				// which replaces whatever protocols were enabled before.
				_servicePointManager.SecurityProtocol = protocols.AggregatedType;

				_logger.Debug($"Successfully updated SecurityProtocol to use {protocolsPrintable}");

				return protocols.AllProtocols;
			}
			catch (Exception exception)
			{
				// This ends the recursion: a single protocol that still fails cannot shrink
				// further, so the empty result means nothing was enabled.
				if (protocols.Count <= 1)
				{
					return new SecurityProtocol[] { };
				}

				_logger.Warn(
					$"Failed to enable {protocolsPrintable} support: {exception.Message}. " +
					"Retrying with fewer protocols...");

				return TrySetSecurityProtocols(protocols.AllProtocols.Take(protocols.Count - 1));
			}
		}

		private IEnumerable<SecurityProtocol> TryGetSecurityProtocols()
		{
			var protocolsToCheck = new SecurityProtocolCollection(_checkedProtocols);

			try
			{
				var protocols = _servicePointManager.SecurityProtocol;

				// The LINQ query is deferred. The flags are read once here, but the filtering runs
				// when the caller enumerates the result, outside this try block.
				return
					from protocol in protocolsToCheck
					where (protocols & protocol.SystemType) != 0
					select protocol.Type;
			}
			catch (Exception exception)
			{
				_logger.Error(exception, "Failed to get available security protocols");

				return new SecurityProtocol[] {};
			}
		}

		private class SecurityProtocolInfo
		{
			public SecurityProtocolInfo(SecurityProtocol type)
			{
				Type = type;
			}

			public SecurityProtocol Type { get; }

			/// <summary>
			/// Any value that is neither Tls12 nor Tls13 throws. Inside TrySetSecurityProtocols
			/// that exception is caught and triggers the shorter retry.
			/// </summary>
			public SecurityProtocolType SystemType
			{
				get
				{
					switch (Type)
					{
						case SecurityProtocol.Tls12:
							return SecurityProtocolType.Tls12;
						case SecurityProtocol.Tls13:
							return (SecurityProtocolType)12288; // SecurityProtocolType.Tls13 is available only starting from .NET 4.8 
						default:
							throw new InvalidOperationException($"Unknown secure protocol type: {Type}");
					}
				}
			}
		}

		private class SecurityProtocolCollection : IEnumerable<SecurityProtocolInfo>
		{
			private readonly SecurityProtocolInfo[] _protocols;
			
			public SecurityProtocolCollection(IEnumerable<SecurityProtocol> protocols)
			{
				_protocols = protocols.Select(protocol => new SecurityProtocolInfo(protocol)).ToArray();
			}

			public SecurityProtocol[] AllProtocols => _protocols.Select(protocol => protocol.Type).ToArray();

			/// <summary>
			/// Aggregate without a seed throws on an empty collection. The lists set here always
			/// hold at least one protocol, because retries happen only while Count is 2 or more.
			/// </summary>
			public SecurityProtocolType AggregatedType =>
				_protocols
					.Select(protocol => protocol.SystemType)
					.Aggregate((x, y) => x | y);

			public int Count => _protocols.Length;

			private string[] ProtocolNames => _protocols.Select(protocol => protocol.Type.ToString()).ToArray();

			public IEnumerator<SecurityProtocolInfo> GetEnumerator()
			{
				return _protocols.AsEnumerable().GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			/// <summary>
			/// Produces text such as "Tls12, Tls13" for the log messages.
			/// </summary>
			public override string ToString()
			{
				return string.Join(", ", ProtocolNames);
			}
		}
	}
}
