// Replacement for the StreamInfo library: a file's data stream, opened for the shredder to overwrite.
// The main (unnamed) stream of a path is the file itself.
namespace System.IO
{
    public class StreamInfo
    {
        public StreamInfo(string path) { FullName = Path.GetFullPath(path); }

        public string FullName { get; }

        public FileStream Open(FileMode mode, FileAccess access) => new FileStream(FullName, mode, access, FileShare.None);

        public FileStream Open() => Open(FileMode.OpenOrCreate, FileAccess.ReadWrite);
    }
}
