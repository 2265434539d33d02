/*
 * Extracts a whole zip archive to a folder, following Ionic.Zip's policy for existing files.
 */
using Ionic.Zip;

namespace Dalrotia.OE.ServiceHost
{
    public interface IZipFileHandler
    {
        void ExtractAll(string zipFilePath, string pathToExtract, ExtractExistingFileAction fileAction);
    }
}
