/*
 * Supplies a JSON web token asynchronously for authenticating REST calls.
 */
using System.Threading.Tasks;

namespace Dalrotia.Connect.Installer.REST.Authentication {
	public interface IJsonWebTokenProvider {
		Task<JsonWebToken> GetJsonWebTokenAsync();
	}
}
