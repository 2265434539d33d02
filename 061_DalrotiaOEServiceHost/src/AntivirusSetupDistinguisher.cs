/*
 * Classifies a setup file as a webloader purely by size: a file under 10,485,760 bytes (10 MiB)
 * counts as a webloader.
 */
using System.IO;

namespace Dalrotia.OE.ServiceHost
{
    public interface IAntivirusSetupDistinguisher
    {
        bool IsWebloader(string pathToSetup);
    }

    public class AntivirusSetupDistinguisher : IAntivirusSetupDistinguisher
    {
        private const long TenMegabytes = 10485760L;

        public bool IsWebloader(string pathToSetup)
        {
            return IsFileSmallerThanTenMegabytes(pathToSetup);
        }

        private bool IsFileSmallerThanTenMegabytes(string pathToSetup)
        {
            // FileInfo.Length throws if the file does not exist.
            var fileInfo = new FileInfo(pathToSetup);
            return fileInfo.Length < TenMegabytes;
        }
    }
}
