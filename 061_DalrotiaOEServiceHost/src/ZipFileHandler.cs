/*
 * Extracts every entry of a zip archive into a folder with DotNetZip, applying the given policy to
 * files that already exist, then closes the archive.
 */
using System.ComponentModel.Composition;
using Ionic.Zip;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof (IZipFileHandler))]
    public class ZipFileHandler : IZipFileHandler
    {
        public void ExtractAll(string zipFilePath, string pathToExtractTo, ExtractExistingFileAction fileAction)
        {
            using (var zip = ZipFile.Read(zipFilePath))
            {
                zip.ExtractAll(pathToExtractTo, fileAction);
            }
        }
    }
}
