// Replacement for the SevenZipSharp library (namespace SevenZip): the members PrivacyPal's ZipEncryption calls.
// Zip archives (ZipCrypto password) are written and read by DotNetZip. The 7z format needs the native 7-Zip engine
// (7z.dll), which no package here runs on Linux: this plain stand-in refuses it with NotSupportedException, and
// Check() answers false for an archive that is not a zip.
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;

namespace SevenZip
{
    public enum OutArchiveFormat { SevenZip, Zip }

    public enum CompressionMode { Create, Append }

    public enum CompressionLevel { None, Fast, Low, Normal, High, Ultra }

    public enum CompressionMethod { Copy, Deflate, Deflate64, BZip2, Lzma, Lzma2, Ppmd, Default }

    public enum ZipEncryptionMethod { ZipCrypto, Aes128, Aes192, Aes256 }

    public enum EventSynchronizationStrategy { Default, AlwaysAsynchronous, AlwaysSynchronous }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone) { PercentDone = percentDone; }
        public byte PercentDone { get; }
        public bool Cancel { get; set; }
    }

    public class FileNameEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class FileInfoEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class FileOverwriteEventArgs : EventArgs
    {
        public FileOverwriteEventArgs(string fileName) { FileName = fileName; }
        public string FileName { get; set; }
        public bool Cancel { get; set; }
    }

    public static class SevenZipBase
    {
        /// <summary>Where the native engine lies; zip archives need none, so the path is not used.</summary>
        public static void SetLibraryPath(string libraryPath) { }
    }

    public class SevenZipCompressor
    {
        /// <summary>
        /// Of these settings, only the archive format, the zip encryption method,
        /// DirectoryStructure and a CompressionLevel of None change the output. SevenZipSharp
        /// applies the others, such as the compression method and header encryption. An Append mode
        /// still overwrites the archive here.
        /// </summary>
        public bool DirectoryStructure { get; set; }
        public string DefaultItemName { get; set; }
        public CompressionMode CompressionMode { get; set; }
        public CompressionLevel CompressionLevel { get; set; }
        public EventSynchronizationStrategy EventSynchronization { get; set; }
        public CompressionMethod CompressionMethod { get; set; }
        public bool PreserveDirectoryRoot { get; set; }
        public bool FastCompression { get; set; }
        public bool EncryptHeaders { get; set; }
        public bool ScanOnlyWritable { get; set; }
        public ZipEncryptionMethod ZipEncryptionMethod { get; set; }
        public OutArchiveFormat ArchiveFormat { get; set; }

        public event EventHandler<FileNameEventArgs> FileCompressionStarted;
        public event EventHandler<ProgressEventArgs> Compressing;

        public void CompressFiles(string archiveName, params string[] fileFullNames) => CompressFilesEncrypted(archiveName, "", fileFullNames);

        public void CompressFiles(Stream archiveStream, params string[] fileFullNames) => CompressFilesEncrypted(archiveStream, "", fileFullNames);

        public void CompressFilesEncrypted(string archiveName, string password, params string[] fileFullNames)
        {
            using (var stream = File.Create(archiveName))
                CompressFilesEncrypted(stream, password, fileFullNames);
        }

        /// <summary>Writes the files into a zip archive on the stream; with DirectoryStructure their folders below the
        /// folder they share are kept. Leaves the stream open.</summary>
        public void CompressFilesEncrypted(Stream archiveStream, string password, params string[] fileFullNames)
        {
            if (ArchiveFormat != OutArchiveFormat.Zip || (!string.IsNullOrEmpty(password) && ZipEncryptionMethod != ZipEncryptionMethod.ZipCrypto))
                throw new NotSupportedException("The " + ArchiveFormat + " format with " + ZipEncryptionMethod + " needs the native 7-Zip engine, which is not in this build");
            var root = fileFullNames.Select(Path.GetDirectoryName).Aggregate((a, b) => CommonFolder(a, b));
            using (var zip = new ZipFile())
            {
                if (!string.IsNullOrEmpty(password))
                {
                    zip.Password = password;
                    zip.Encryption = EncryptionAlgorithm.PkzipWeak;
                }
                if (CompressionLevel == CompressionLevel.None)
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                foreach (var file in fileFullNames)
                    zip.AddFile(file, DirectoryStructure ? Path.GetDirectoryName(file).Substring(root.Length).TrimStart(Path.DirectorySeparatorChar) : "");
                zip.SaveProgress += (sender, e) =>
                {
                    if (e.EventType == ZipProgressEventType.Saving_BeforeWriteEntry)
                    {
                        // The arguments are empty here, unlike SevenZipSharp, whose arguments name
                        // the file and give its progress percentage.
                        var started = new FileNameEventArgs();
                        FileCompressionStarted?.Invoke(this, started);
                        e.Cancel = started.Cancel;
                    }
                    else if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
                    {
                        var progress = new ProgressEventArgs((byte)(e.EntriesSaved * 100 / e.EntriesTotal));
                        Compressing?.Invoke(this, progress);
                        e.Cancel = progress.Cancel;
                    }
                };
                zip.Save(archiveStream);
            }
        }

        private static string CommonFolder(string a, string b)
        {
            while (a.Length > 0 && !(b + Path.DirectorySeparatorChar).StartsWith(a + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                a = Path.GetDirectoryName(a) ?? "";
            return a;
        }
    }

    public class SevenZipExtractor
    {
        private readonly Stream _archive;
        private readonly string _password;

        public SevenZipExtractor(Stream archiveStream) : this(archiveStream, null) { }

        public SevenZipExtractor(Stream archiveStream, string password)
        {
            _archive = archiveStream;
            _password = string.IsNullOrEmpty(password) ? null : password;
        }

        public event EventHandler<FileInfoEventArgs> FileExtractionStarted;
        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<FileOverwriteEventArgs> FileExists;

        /// <summary>Opens the stream as a zip archive (the stream stays open); any other format needs the native engine.</summary>
        private ZipFile Open()
        {
            _archive.Seek(0, SeekOrigin.Begin);
            if (!ZipFile.IsZipFile(_archive, false))
                throw new NotSupportedException("Not a zip archive: other formats need the native 7-Zip engine, which is not in this build");
            _archive.Seek(0, SeekOrigin.Begin);
            var zip = ZipFile.Read(_archive);
            zip.Password = _password;
            return zip;
        }

        /// <summary>True when every file of the archive decompresses with the password and matches its checksum.</summary>
        public bool Check()
        {
            try
            {
                using (var zip = Open())
                    foreach (var entry in zip.Where(e => !e.IsDirectory))
                        entry.Extract(Stream.Null);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Unpacks every file below the folder; a file already there is written under the name FileExists gives.</summary>
        public void ExtractArchive(string directory)
        {
            using (var zip = Open())
            {
                // Folder entries are skipped, so empty folders in the archive are not recreated,
                // unlike extraction by SevenZipSharp.
                var entries = zip.Where(e => !e.IsDirectory).ToList();
                for (var i = 0; i < entries.Count; i++)
                {
                    // The arguments are empty here, unlike SevenZipSharp, whose arguments describe
                    // the archive entry being extracted.
                    var started = new FileInfoEventArgs();
                    FileExtractionStarted?.Invoke(this, started);
                    if (started.Cancel)
                        return;
                    var target = Path.Combine(directory, entries[i].FileName);
                    if (File.Exists(target))
                    {
                        var exists = new FileOverwriteEventArgs(target);
                        FileExists?.Invoke(this, exists);
                        if (exists.Cancel)
                            continue;
                        target = exists.FileName;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    try
                    {
                        using (var output = File.Create(target))
                            entries[i].Extract(output);
                    }
                    catch (Exception)
                    {
                        File.Delete(target);
                        throw;
                    }
                    var progress = new ProgressEventArgs((byte)((i + 1) * 100 / entries.Count));
                    Extracting?.Invoke(this, progress);
                    if (progress.Cancel)
                        return;
                }
            }
        }
    }
}
