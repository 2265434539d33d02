namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper.SecurityProtocols
{
	/// <summary>
	/// Represents an abstraction of an <see cref="System.Net.SecurityProtocolType"/>.
	/// </summary>
	public enum SecurityProtocol
	{
		/// <summary>
		/// Specifies the <c>Transport Layer Security (TLS) 1.2</c> security protocol.
		/// <br/>The <c>TLS</c> protocol is defined in IETF RFC 5246.
		/// </summary>
		Tls12,
		/// <summary>
		/// Specifies <c>TLS 1.3</c> security protocol.
		/// <br/>The <c>TLS</c> protocol is defined in IETF RFC 5246.
		/// </summary>
		Tls13
	}
}
