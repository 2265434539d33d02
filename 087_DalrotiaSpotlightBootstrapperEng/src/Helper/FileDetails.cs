/*
 * Read-only record of a file's name, size, MD5 hex string and its first and last bytes, set once
 * in the constructor. FileDetailsCollector leaves Size at -1 and Md5Hash empty when it could not
 * read them.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    public class FileDetails
    {
        public long Size { get; }
        public string Md5Hash { get; }
        public byte[] DataStart { get; }
        public byte[] DataEnd { get; }
        public string Name { get; }

        public FileDetails(string fileName, long fileSize, string md5Hash, byte[] fileDataStart, byte[] fileDataEnd)
        {
            Name = fileName;
            Size = fileSize;
            Md5Hash = md5Hash;
            DataStart = fileDataStart;
            DataEnd = fileDataEnd;
        }
    }
}
