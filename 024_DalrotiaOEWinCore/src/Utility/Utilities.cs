// The SHA-2 check and the router lookup the service host imports (first commit lacks the classes).
using System.ComponentModel.Composition;
using System.Security.Cryptography;

namespace Dalrotia.OE.WinCore.Utility
{
    [Export(typeof(ISha2Encryption))]
    public class Sha2Encryption : ISha2Encryption
    {
        /// <summary>True when the system can compute a SHA-256 hash.</summary>
        public bool IsSupported()
        {
            try
            {
                using (var sha = SHA256.Create())
                    return sha.ComputeHash(new byte[1]).Length == 32;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }

    /// <summary>Stand-in for the home-router discovery (a device on the network): it finds no router.</summary>
    [Export(typeof(IRouterInfoProvider))]
    public class RouterInfoProvider : IRouterInfoProvider
    {
        public void WarmUp()
        {
        }

        public IoTDeviceData RequestRouterInfo() => null;
    }
}
