/*
 * Extracts a zip archive into a folder, applying a DotNetZip rule for files that already exist.
 */
using Dalrotia.OE.WinCore.Interface;
using Ionic.Zip;

namespace Dalrotia.OE.ServiceHost
{
    public interface IZipFileHandler
    {
        void ExtractAll(string zipFilePath, string pathToExtract, ExtractExistingFileAction fileAction);
    }
}
