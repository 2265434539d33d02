using System.Net;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper.SecurityProtocols
{
	/// <summary>
	/// Provides methods to manipulate <see cref="SecurityProtocol"/>.
	/// </summary>
	public interface IServicePointManager
	{
		/// <summary>
		/// Gets or sets the security protocol.
		/// </summary>
		SecurityProtocolType SecurityProtocol { get; set; }
	}
}
