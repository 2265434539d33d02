using System.Text;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;

namespace Dalrotia.PrivacyPal.Core.Host.Backends
{
    /// <summary>
    /// Both calls first set the native application id to 3 so the native library reads the expected
    /// subdirectory.
    /// </summary>
    public class LegacyFileEncrypterBackend : ILegacyFileEncrypterBackend
    {
        public bool Decrypt(string inputFile, string outputFile, string password)
        {
            // Force buggy MyA Optimizer native dll to read the correct subdirectory
            ApiCommon.CommonV1SetApplication(3);
            return ApiFileEncrypter.FileEncrypterV1Decrypt(inputFile, outputFile, password);
        }

        public bool Hint(string inputFile, out string hint)
        {
            // The hint buffer holds 256 characters.
            var hintBuilder = new StringBuilder(256);
            // Force buggy MyA Optimizer native dll to read the correct subdirectory
            ApiCommon.CommonV1SetApplication(3);
            var result = ApiFileEncrypter.FileEncrypterV1Hint(inputFile, hintBuilder);
            hint = hintBuilder.ToString();
            return result;
        }
    }
}
