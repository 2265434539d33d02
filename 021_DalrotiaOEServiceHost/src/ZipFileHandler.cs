/*
 * Opens a zip archive with Ionic.Zip, extracts every entry to the target folder according to
 * fileAction, and then disposes the archive.
 */
namespace Dalrotia.OE.ServiceHost
{
    using Ionic.Zip;

    public class ZipFileHandler : IZipFileHandler
    {
        public void ExtractAll(string zipFilePath, string pathToExtractTo, ExtractExistingFileAction fileAction)
        {
            using (var zipFile = ZipFile.Read(zipFilePath))
            {
                zipFile.ExtractAll(pathToExtractTo, fileAction);
            }
        }
    }
}
