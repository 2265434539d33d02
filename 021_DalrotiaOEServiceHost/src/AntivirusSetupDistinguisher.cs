/*
 * Classifies a setup file as a web loader purely by its size. Any file under 10485760 bytes (10 ×
 * 1024 × 1024) counts as one.
 */
using System.IO;

namespace Dalrotia.OE.ServiceHost
{
    public class AntivirusSetupDistinguisher : IAntivirusSetupDistinguisher
    {
        public bool IsWebloader(string pathToSetup)
        {
            return IsFileSmallerThanTenMegabytes(pathToSetup);
        }

        private bool IsFileSmallerThanTenMegabytes(string pathToSetup)
        {
            // FileInfo.Length throws if the file does not exist, and the exception is not caught
            // here.
            var file = new FileInfo(pathToSetup);
            return file.Length < 10485760;
        }
    }
}
