/*
 * Packs files and folders into a 7-Zip or Zip archive, with an optional password, through the
 * SevenZipSharp wrapper, and also unpacks and checks such archives. The user password is not given
 * to 7-Zip as typed: it is stretched with PBKDF2 over a random 32-byte salt, and the Base64 form
 * of the 20-byte result becomes the archive password. The salt and an optional plain-text hint are
 * appended after the archive data as a trailer. The trailer holds the hint, a colon, the trailer
 * length, the text ":hint", and then the 32 salt bytes. The reading methods cut this trailer off
 * the file on disk, work on the bare archive and then append the trailer again, so the file is
 * changed in place while they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using SevenZip;

namespace Dalrotia.PrivacyPal.Core.Host.Services
{
    /// <summary>
    /// The outer class only holds the delegate types used by the nested Encryption class; an
    /// instance of it carries no state.
    /// </summary>
    public class ZipEncryption
    {
        #region Delegates

        public delegate void StartedEventHandler(object sender);

        public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

        public delegate void FinishedEventHandler(object sender);

        #endregion

        public ZipEncryption()
        {
        }

        /// <summary>
        ///     Encryption which performs Zip and 7-Zip compression 
        /// </summary>
        public class Encryption
        {
            #region Events

            public event StartedEventHandler Started;

            public event ProgressEventHandler Progress;

            public event FinishedEventHandler Finished;

            #endregion

            /// <summary>
            ///     Types of outputs available to integrate with the File Shredder.
            ///     Serves as an alternative to creating one archive for all outputs.
            ///     SizeLimited is not implemented.
            /// </summary>
            public enum OutputType
            {
                Archive,
                Individual,
                SizeLimited
            }

            /// <summary>
            /// Holds the 32 random bytes from HashPassword when compressing, or the salt read back
            /// from the trailer when reading; AttachHintAndSaltToFile appends it.
            /// </summary>
            private byte[] _salt;
            /// <summary>
            /// The 20-byte PBKDF2 output whose Base64 form is used as the 7-Zip password.
            /// </summary>
            private byte[] _hash;
            /// <summary>
            /// Set by Cancel; nothing in this class sets it back to false, so after Cancel, later
            /// calls on the same instance also stop early.
            /// </summary>
            private bool _cancel;

            /// <summary>
            ///     List of input files to encrypt or decrypt
            /// </summary>
            public List<string> InputFiles { get; set; }

            /// <summary>
            ///     Desired output name of .zip file after encryption
            /// </summary>
            public string OutputName { get; set; }

            /// <summary>
            ///     Directory to dump encrypted file.
            /// </summary>
            public string OutputDirectory { get; set; }

            /// <summary>
            ///     Hint to remember password setting
            /// </summary>
            public string Hint { get; set; }

            /// <summary>
            ///     Zip method of encryption. Keeping 7-Zip as default is suggested.
            /// </summary>
            public ZipEncryptionMethod EncryptionMethod { get; set; }

            /// <summary>
            ///     What type of output should the program dump.
            ///     NOTE: SizeLimited is not working
            /// </summary>
            public OutputType OutputPreference { get; set; }

            /// <summary>
            ///     Should encryption delete files that it zips
            /// </summary>
            public bool DeleteSource { get; set; }

            /// <summary>
            ///     Should overwrite existing files with same name
            /// </summary>
            public bool OverWrite { get; set; }

            /// <summary>
            ///     Amount done to update Progress
            /// </summary>
            public int PercentDone { get; set; }

            /// <summary>
            ///     Zip File Output Path
            /// </summary>
            private string OutputString { get; set; }

            /// <summary>
            ///     Owner of Seven Zip Extractor/Compressor
            /// </summary>
            private Thread AbortionThread { get; set; }

            /// <summary>
            ///     Master FileStream of Seven Zip Extractor/Compressor
            /// </summary>
            private FileStream AbortionStream { get; set; }

            /// <summary>
            /// With these defaults, ResolveSettings chooses the 7-Zip format, all inputs go into a
            /// single archive, and existing output files are not overwritten.
            /// </summary>
            public Encryption()
            {
                InputFiles = new List<string>();
                OutputName = string.Empty;
                Hint = string.Empty;
                EncryptionMethod = ZipEncryptionMethod.Aes256; //Recommended
                OutputPreference = OutputType.Archive;
                DeleteSource = false;
                OverWrite = false;
                PercentDone = 0;
            }

            /// <summary>
            ///     This compression is suggested for use.
            ///     Usage: CompressFiles([PASSWORD]);
            /// </summary>
            /// <param name="password">Password to encrypt the file. Set as "" for no password</param>
            public void CompressFiles(string password = "")
            {
                // Started is raised before any work, and Finished is raised on every way out,
                // including cancellation and logged exceptions.
                OnStarted();
                // The native 7z.dll is loaded from the module's folder, and its path is set before
                // the compressor is created.
                SevenZipBase.SetLibraryPath(Path.Combine(GlobalFunctions.GetModuleDir(), "7z.dll"));
                var szc = new SevenZipCompressor();
                try
                {
                    // Directories are expanded into their files first, so the cancel check right
                    // after also covers a cancel made during that walk.
                    SimplifyToFilesOnly();
                    if (_cancel)
                    {
                        OnFinished();
                        return;
                    }
                    szc.DirectoryStructure = true;
                    szc.DefaultItemName = OutputName;
                    szc.CompressionMode = CompressionMode.Create;
                    szc.CompressionLevel = CompressionLevel.None;
                    szc.EventSynchronization = EventSynchronizationStrategy.AlwaysAsynchronous;
                    // ResolveSettings below replaces Ppmd with Deflate or Lzma to suit
                    // EncryptionMethod, so that later call sets the method actually used.
                    szc.CompressionMethod = CompressionMethod.Ppmd;

                    szc.PreserveDirectoryRoot = true;
                    szc.FastCompression = false;
                    szc.EncryptHeaders = true;
                    szc.ScanOnlyWritable = true;
                    szc.ZipEncryptionMethod = EncryptionMethod;

                    // ResolveFileName has to run before the FileStream below because it fills in
                    // OutputString, the path that stream creates. An existing file is truncated
                    // only when OverWrite is set; otherwise a timestamped name is chosen.
                    ResolveFileName(szc);
                    ResolveSettings(szc);

                    // This stream is created in every output mode, and the trailer is appended to
                    // it after the branch below, whichever mode ran.
                    FileStream outputFileStream = new FileStream(OutputString, FileMode.Create);

                    szc.FileCompressionStarted += Szc_FileCompressionStarted;
                    szc.Compressing += Szc_Compressing;

                    AbortionThread = Thread.CurrentThread;
                    AbortionStream = outputFileStream;

                    // A fresh salt and hash are made even without a password, so the salt trailer
                    // is written in both cases; the hash is simply not used then.
                    HashPassword(password);

                    if (OutputPreference == OutputType.Archive)
                    {
                        if (string.IsNullOrEmpty(password))
                        {
                            szc.CompressFiles(outputFileStream, InputFiles.ToArray());
                        }
                        else
                        {
                            // The Base64 of the 20-byte hash is 28 characters ending in one '='.
                            // DecompressFiles rebuilds the same string from the stored salt.
                            szc.CompressFilesEncrypted(outputFileStream, Convert.ToBase64String(_hash), InputFiles.ToArray());
                        }
                    }
                    else if (OutputPreference == OutputType.Individual)
                    {
                        // Individual mode writes one output per input into OutputDirectory, named
                        // after the input without its extension.
                        string ext = (EncryptionMethod == ZipEncryptionMethod.Aes256) ? ".aef3" : ".zip";
                        if (string.IsNullOrEmpty(password))
                        {
                            foreach (string file in InputFiles)
                            {
                                // Individual outputs without a password are written by path and
                                // get no trailer.
                                szc.CompressFiles(OutputDirectory + "\\" + Path.GetFileNameWithoutExtension(file) + ext, file);
                            }
                        }
                        else
                        {
                            foreach (string file in InputFiles)
                            {
                                using (FileStream individualStream = new FileStream(OutputDirectory + "\\" + Path.GetFileNameWithoutExtension(file) + ext, FileMode.Create))
                                {
                                    szc.CompressFilesEncrypted(individualStream, Convert.ToBase64String(_hash), file);
                                    // The trailer must follow the archive bytes, so the stream is
                                    // moved to its end first.
                                    individualStream.Seek(0, SeekOrigin.End);
                                    AttachHintAndSaltToFile(individualStream);
                                }
                            }
                        }
                    }
                    else if (OutputPreference == OutputType.SizeLimited)
                    {
                        Log.Error(LogModule.PrivacyPrivacy, "Size Limited is not currently implemented");
                    }
                    else
                    {
                        Log.Error(LogModule.PrivacyPrivacy, "Invalid output type for size/individial/archive");
                    }

                    szc.FileCompressionStarted -= Szc_FileCompressionStarted;
                    szc.Compressing -= Szc_Compressing;

                    outputFileStream.Seek(0, SeekOrigin.End);
                    // Every reader takes the last 32 bytes as the salt, so nothing may be written
                    // to this file after this call.
                    AttachHintAndSaltToFile(outputFileStream);

                    // Cleanup closes the stream, deletes the sources if asked, and replaces the
                    // salt and hash with zeroed arrays.
                    Cleanup(outputFileStream);
                }
                catch (ArgumentException e)
                {
                    // Argument errors are only logged. These include an unsupported
                    // EncryptionMethod from ResolveSettings and an empty InputFiles in
                    // ResolveFileName, so the caller still gets Finished but no exception.
                    Log.Error(LogModule.PrivacyPrivacy, "Argument exception\n" + e.Message);
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.PrivacyPrivacy, e.Message);
                }
                OnFinished();
            }

            /// <summary>
            ///     Compresses the given items into an archive in the output directory.
            /// </summary>
            /// <param name="inputItems"></param>
            /// <param name="outFile"></param>
            /// <param name="outDir"></param>
            /// <param name="password"></param>
            public void CompressFiles(List<string> inputItems, string outFile, string outDir, string password = "")
            {
                // This overload does not touch Hint, so any hint set earlier on the instance still
                // goes into the trailer.
                InputFiles = inputItems;
                OutputName = outFile;
                OutputDirectory = outDir;
                CompressFiles(password);
            }

            /// <summary>
            ///     Compresses the given items into an archive in the output directory and stores the password hint.
            /// </summary>
            /// <param name="inputItems"></param>
            /// <param name="outFile"></param>
            /// <param name="outDir"></param>
            /// <param name="hint"></param>
            /// <param name="password"></param>
            public void CompressFiles(List<string> inputItems, string outFile, string outDir, string hint, string password = "")
            {
                // Hint is set before compressing, so the trailer includes it whenever it is not
                // empty.
                InputFiles = inputItems;
                OutputName = outFile;
                OutputDirectory = outDir;
                Hint = hint;
                CompressFiles(password);
            }

            /// <summary>
            ///     Method to decompress files. 
            /// 
            ///     Note: Supports Zip and 7-Zip extraction on their own file extensions (.zip and .7z)
            /// </summary>
            /// <param name="password"></param>
            public void DecompressFiles(string password)
            {
                OnStarted();
                // Each archive carries its own salt and hint, so each one is read, stripped and put
                // back in turn.
                foreach (string file in InputFiles)
                {
                    // The archive is opened read-write because the trailer is cut off the file on
                    // disk before extraction.
                    FileStream fs = new FileStream(file, FileMode.Open);
                    // The last 32 bytes are always the salt, since AttachHintAndSaltToFile writes
                    // it last.
                    fs.Seek(-32, SeekOrigin.End);
                    _salt = new byte[32];
                    fs.Read(_salt, 0, 32);
                    // After the salt is cut off, any hint text is left at the end of the file,
                    // where the next check looks for the word hint.
                    fs.SetLength(fs.Length - 32);

                    fs.Seek(-4, SeekOrigin.End);
                    byte[] check = new byte[4];
                    fs.Read(check, 0, 4);
                    // A hint trailer ends with the four ASCII bytes "hint"; anything else means
                    // the salt followed the archive directly.
                    if (Encoding.ASCII.GetString(check) == "hint")
                    {
                        // Ten bytes are enough to take in the size field between two colons. For
                        // hint "abc", the trailer "abc:11:hint" ends in "bc:11:hint", and its
                        // second field is 11.
                        check = new byte[10];
                        fs.Seek(-10, SeekOrigin.End);
                        fs.Read(check, 0, 10);
                        string str = Encoding.ASCII.GetString(check);
                        char[] splitCharacters = { ':' };
                        string[] words = str.Split(splitCharacters);
                        int size;
                        try
                        {
                            size = ParseHintSize(words, fs.Length);
                        }
                        catch
                        {
                            RestoreSaltAndClose(fs);
                            throw;
                        }

                        // The size counts the whole hint trailer, so reading that many bytes from
                        // the end gives "abc:11:hint", and the text before the first colon is the
                        // hint.
                        check = new byte[size];
                        fs.Seek(-size, SeekOrigin.End);
                        fs.Read(check, 0, size);
                        str = Encoding.ASCII.GetString(check);

                        words = str.Split(splitCharacters);
                        Hint = words[0];

                        // After this cut the file holds only the archive bytes, which is what
                        // SevenZipExtractor needs.
                        fs.SetLength(fs.Length - size);
                    }
                    else
                    {
                        Hint = string.Empty;
                    }

                    // The hash is rebuilt from the stored salt, and with the right password it
                    // equals the one made during compression.
                    RetrieveHash(password, _salt);
                    fs.Close();

                    try
                    {
                        SevenZipExtractor sze;
                        fs = new FileStream(file, FileMode.Open);
                        // An empty password opens the archive without a key, which matches
                        // archives that CompressFiles wrote without a password.
                        if (string.IsNullOrEmpty(password))
                        {
                            sze = new SevenZipExtractor(fs);
                        }
                        else
                        {
                            sze = new SevenZipExtractor(fs, Convert.ToBase64String(_hash));
                        }
                        sze.FileExtractionStarted += Sze_FileExtractionStarted;
                        sze.Extracting += Sze_Extracting;
                        sze.FileExists += Sze_OnFileExists;

                        AbortionThread = Thread.CurrentThread;
                        AbortionStream = fs;

                        // Name clashes in OutputDirectory are settled by Sze_OnFileExists, which
                        // picks a numbered name instead of overwriting.
                        sze.ExtractArchive(OutputDirectory);

                        sze.FileExists -= Sze_OnFileExists;
                        sze.Extracting -= Sze_Extracting;
                        sze.FileExtractionStarted -= Sze_FileExtractionStarted;

                        // A cancelled extraction keeps the archive even when DeleteSource is set.
                        if (DeleteSource && !_cancel)
                        {
                            fs.Close();
                            // when we selected this option the zip files might be readonly and thus won't be deleted
                            File.SetAttributes(file, FileAttributes.Normal);
                            File.Delete(file);
                        }

                        fs.Close();
                    }
                    catch (Exception ex)
                    {
                        // Extraction errors are only logged; the trailer step below still runs
                        // before the next archive.
                        Log.Error(LogModule.PrivacyPrivacy, "Data: " + ex.Data + " Message: " + ex.Message + " Source: " + ex.Source);
                    }

                    // Puts the hint and salt back on the archive so it can be opened again. The
                    // Hint used is the one just read from the file.
                    if (!DeleteSource || File.Exists(file))
                    {
                        fs.Close();
                        fs = new FileStream(file, FileMode.Open);
                        fs.Seek(0, SeekOrigin.End);
                        AttachHintAndSaltToFile(fs);
                        fs.Close();
                    }
                }

                OnFinished();
            }

            /// <summary>
            ///     Appends the hint (if any) and the salt to the end of the archive stream.
            /// </summary>
            private void AttachHintAndSaltToFile(FileStream fs)
            {
                // With a null stream nothing is appended, not even the salt.
                if(fs == null)
                {
                    return;
                }

                // An empty Hint writes only the salt, which gives the shorter layout that readers
                // detect because the word hint is missing.
                if (Hint != string.Empty)
                {
                    // The length field counts its own digits, so it takes two passes. For Hint
                    // "abc" the first pass uses the one digit of 9, giving 3+1+6 = 10. The second
                    // uses the two digits of 10, giving 3+2+6 = 11, and "abc:11:hint" is indeed 11
                    // bytes.
                    int hintSize = Encoding.ASCII.GetByteCount(Hint) + Encoding.ASCII.GetByteCount((6 + Hint.Length).ToString()) + 6;
                    // - hint:HINT:HintSize = Hint + HintSize + 4(ascii len for hint) + 2(':')
                    // - hintSize = Hint.length + HintSizeDigits + 6
                    int compensate = Encoding.ASCII.GetByteCount(Hint) + Encoding.ASCII.GetByteCount(hintSize.ToString()) + 6;
                    // HintSizeDigits = HintSize.ToString().length
                    string str = String.Format("{0}:{1}:hint", Hint, compensate);
                    // The hint is written as ASCII, so characters outside ASCII are stored and
                    // read back as '?'.
                    fs.Write(Encoding.ASCII.GetBytes(str), 0, Encoding.ASCII.GetByteCount(str));
                }
                // The salt always comes last, which is the fixed point every reading method relies
                // on.
                fs.Write(_salt, 0, _salt.Length);
            }

            /// <summary>
            ///     Method to decompress files. 
            /// 
            ///     Note: Supports Zip and 7-Zip extraction on their own file extensions (.zip and .7z)
            /// </summary>
            /// <param name="inputItems"></param>
            /// <param name="outDir"></param>
            /// <param name="password"></param>
            public void DecompressFiles(List<string> inputItems, string outDir, string password)
            {
                // InputFiles and OutputDirectory are replaced before extracting.
                InputFiles = inputItems;
                OutputDirectory = outDir;
                DecompressFiles(password);
            }

            /// <summary>
            ///     Method to check whether you will decompress successfully.
            /// </summary>
            /// <param name="inFile">Input file to check status of</param>
            /// <param name="password">Password to check against</param>
            /// <returns></returns>
            public bool CheckIntegrity(string inFile, string password)
            {
                // The trailer is read just as DecompressFiles reads it, cutting it off the file on
                // disk.
                FileStream outputFileStream = new FileStream(inFile, FileMode.Open);
                outputFileStream.Seek(-32, SeekOrigin.End);
                _salt = new byte[32];
                outputFileStream.Read(_salt, 0, 32);
                outputFileStream.SetLength(outputFileStream.Length - 32);
                
                outputFileStream.Seek(-4, SeekOrigin.End);
                byte[] check = new byte[4];
                outputFileStream.Read(check, 0, 4);
                if (Encoding.ASCII.GetString(check) == "hint")
                {
                    check = new byte[10];
                    outputFileStream.Seek(-10, SeekOrigin.End);
                    outputFileStream.Read(check, 0, 10);
                    string str = Encoding.ASCII.GetString(check);
                    char[] splitCharacters = { ':' };
                    string[] words = str.Split(splitCharacters);
                    int size;
                    try
                    {
                        size = ParseHintSize(words, outputFileStream.Length);
                    }
                    catch
                    {
                        RestoreSaltAndClose(outputFileStream);
                        throw;
                    }

                    check = new byte[size];
                    outputFileStream.Seek(-size, SeekOrigin.End);
                    outputFileStream.Read(check, 0, size);
                    str = Encoding.ASCII.GetString(check);

                    words = str.Split(splitCharacters);
                    Hint = words[0];

                    outputFileStream.SetLength(outputFileStream.Length - size);
                }

                RetrieveHash(password, _salt);
                outputFileStream.Close();

                // Records whether the trailer is back on the file, so the catch block appends it
                // only if no earlier path did; appending twice would leave a second trailer after
                // the first.
                bool trailerRestored = false;
                try
                {
                    outputFileStream = new FileStream(inFile, FileMode.Open);
                    SevenZipExtractor szc;
                    if (string.IsNullOrEmpty(password))
                    {
                        szc = new SevenZipExtractor(outputFileStream);
                    }
                    else
                    {
                        szc = new SevenZipExtractor(outputFileStream, Convert.ToBase64String(_hash));
                    }
                    using (outputFileStream)
                    {
                        // Both results put the trailer back before returning, so a failed check
                        // leaves the file as it was found.
                        if (szc.Check())
                        {
                            outputFileStream.Seek(0, SeekOrigin.End);
                            AttachHintAndSaltToFile(outputFileStream);
                            trailerRestored = true;
                            outputFileStream.Close();
                            return true;
                        }
                        outputFileStream.Seek(0, SeekOrigin.End);
                        AttachHintAndSaltToFile(outputFileStream);
                        trailerRestored = true;
                        outputFileStream.Close();
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.PrivacyPrivacy, "Error with integrity check, Exception - " + e);
                    outputFileStream.Close();
                    if (!trailerRestored)
                    {
                        try
                        {
                            // A new stream is opened because the one above is closed. If this also
                            // fails it is only logged, and the file stays without its trailer.
                            using (FileStream restoreStream = new FileStream(inFile, FileMode.Open))
                            {
                                restoreStream.Seek(0, SeekOrigin.End);
                                AttachHintAndSaltToFile(restoreStream);
                            }
                        }
                        catch (Exception restoreError)
                        {
                            Log.Error(LogModule.PrivacyPrivacy, "Could not restore archive trailer: " + restoreError.Message);
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            ///     Method to acquire hint
            /// </summary>
            /// <param name="inputFile"></param>
            /// <returns></returns>
            public string GetHint(string inputFile)
            {
                // Only the salt is cut off here; the hint text stays in the file and is just read.
                FileStream outputFileStream = new FileStream(inputFile, FileMode.Open);
                outputFileStream.Seek(-32, SeekOrigin.End);
                _salt = new byte[32];
                outputFileStream.Read(_salt, 0, 32);
                outputFileStream.SetLength(outputFileStream.Length - 32);

                outputFileStream.Seek(-4, SeekOrigin.End);
                byte[] check = new byte[4];
                outputFileStream.Read(check, 0, 4);
                if (Encoding.ASCII.GetString(check) == "hint")
                {
                    check = new byte[10];
                    outputFileStream.Seek(-10, SeekOrigin.End);
                    outputFileStream.Read(check, 0, 10);
                    string str = Encoding.ASCII.GetString(check);
                    char[] splitCharacters = { ':' };
                    string[] words = str.Split(splitCharacters);
                    int size;
                    try
                    {
                        size = ParseHintSize(words, outputFileStream.Length);
                    }
                    catch
                    {
                        RestoreSaltAndClose(outputFileStream);
                        throw;
                    }

                    check = new byte[size];
                    outputFileStream.Seek(-size, SeekOrigin.End);
                    outputFileStream.Read(check, 0, size);
                    str = Encoding.ASCII.GetString(check);

                    words = str.Split(splitCharacters);
                    Hint = words[0];
                }
                else
                {
                    Hint = string.Empty;
                }

                // Only the salt is written back, which rebuilds the original bytes because the
                // hint was never removed.
                outputFileStream.Seek(0, SeekOrigin.End);
                outputFileStream.Write(_salt, 0, _salt.Length);
                outputFileStream.Close();
                return Hint;
            }

            /// <summary>
            ///     Attempt breaking off encryption process.
            /// </summary>
            public void Cancel()
            {
                // Only sets a flag. The flag is checked while expanding directories, before output
                // is created, in the 7-Zip progress and per-file events, and before sources are
                // deleted.
                _cancel = true;
            }

            /// <summary>
            /// available is the file length after the salt was removed, so a missing, non-numeric,
            /// zero, negative or oversized field is rejected before it is used to seek. Example:
            /// fields "bc", "11", "hint" with 500 bytes left give 11.
            /// </summary>
            private static int ParseHintSize(string[] words, long available)
            {
                int size;
                if (words.Length < 2 || !Int32.TryParse(words[1], out size) || size <= 0 || size > available)
                {
                    throw new InvalidDataException("Invalid hint size in archive trailer");
                }
                return size;
            }

            /// <summary>
            /// Writes the salt back to the end of the stream and closes it.
            /// </summary>
            private void RestoreSaltAndClose(FileStream fs)
            {
                // At this point the salt has been cut off but the hint has not, so appending the
                // salt alone rebuilds the original file.
                fs.Seek(0, SeekOrigin.End);
                fs.Write(_salt, 0, _salt.Length);
                fs.Close();
            }


            /// <summary>
            /// Recurses through subfolders and adds each file's full path. An error in one folder
            /// is logged and skips that folder and its subfolders, while the walk of its siblings
            /// goes on.
            /// </summary>
            private void AddFilesFromDirectory(string directory, List<string> files)
            {
                if (_cancel)
                {
                    return;
                }

                try
                {
                    var parent = new DirectoryInfo(directory);
                    files.AddRange(parent.GetFiles().Where(fi => fi.Exists).Select(fi => fi.FullName));
                    foreach (DirectoryInfo dir in parent.GetDirectories())
                    {
                        AddFilesFromDirectory(dir.FullName, files);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.PrivacyPrivacy, "Cannot add file from directory: " + e.Message);
                }
            }

            /// <summary>
            ///     Breaks down folders into their lowest branches (removing branches of files)
            /// </summary>
            private void SimplifyToFilesOnly()
            {
                // A copy is walked because expanding directories appends to InputFiles itself.
                List<string> cachedInputFiles = new List<string>(InputFiles);
                foreach (string x in cachedInputFiles)
                {
                    try
                    {
                        if (Directory.Exists(x))
                        {
                            var parent = Directory.GetParent(x);
                            // A directory whose direct parent is also listed is skipped, since
                            // expanding the parent already adds its files; otherwise they would be
                            // listed twice.
                            if (parent == null || !InputFiles.Contains(parent.FullName))
                            {
                                // The directory entry itself stays in InputFiles next to its
                                // files, which lets Cleanup find and delete it recursively.
                                AddFilesFromDirectory(x, InputFiles);
                            }
                        }
                        else if (!File.Exists(x))
                        {
                            Log.Error(LogModule.PrivacyPrivacy, "Files does not exist to simply: " + x);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(LogModule.PrivacyPrivacy, "Cannot simplify path: " + e.Message);
                    }
                }
            }

            /// <summary>
            ///     Aquires correct file name given a note about taking from the first given paramater.
            ///     Also serves double duty by creating output file path.
            ///     Takes into account no overwrite.
            /// </summary>
            /// <param name="szc"></param>
            private void ResolveFileName(SevenZipCompressor szc)
            {
                // An empty OutputName takes the first input's file or folder name. An empty
                // InputFiles throws ArgumentOutOfRangeException, which CompressFiles logs as an
                // argument error.
                if (OutputName == string.Empty)
                {
                    OutputName = Path.GetFileName(InputFiles[0]);
                }

                // The .aef3 extension is used for both formats, and the leading backslash joins
                // the name to OutputDirectory: "C:\out" and "report" give "C:\out\report.aef3".
                OutputName = "\\" + OutputName + ".aef3";
                OutputString = OutputDirectory + OutputName;

                // A path that is too long is only logged, and the collision check below is then
                // skipped.
                if (OutputName.Length >= 250 || OutputString.Length >= 250)
                {
                    Log.Error(LogModule.PrivacyUI, "Output path is too long");
                    return;
                }
                // Without OverWrite an existing target gets a timestamp added: "report.aef3"
                // becomes "report", then seventeen digits running from year to milliseconds, then
                // ".aef3".
                if (File.Exists(OutputString) && !OverWrite)
                {
                    OutputName = "\\" + Path.GetFileNameWithoutExtension(OutputString) + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".aef3";
                    OutputString = OutputDirectory + OutputName;
                }
            }

            private void ResolveSettings(SevenZipCompressor szc)
            {
                // Any method other than ZipCrypto and Aes256 throws ArgumentException, which
                // CompressFiles logs.
                switch (EncryptionMethod)
                {
                    case ZipEncryptionMethod.ZipCrypto:
                        szc.ArchiveFormat = OutArchiveFormat.Zip;
                        szc.CompressionMethod = CompressionMethod.Deflate;
                        break;
                    case ZipEncryptionMethod.Aes256:
                        szc.ArchiveFormat = OutArchiveFormat.SevenZip;
                        szc.CompressionMethod = CompressionMethod.Lzma;
                        break;
                    default:
                        throw new ArgumentException("Encryption Method not Allowed");
                }
            }

            /// <summary>
            ///     Deletes files if DeleteSource is selected. Sets newly created files to no-attributes 
            /// </summary>
            /// <param name="outputFileStream"></param>
            private void Cleanup(FileStream outputFileStream)
            {
                outputFileStream.Close();
                if (DeleteSource && !_cancel)
                {
                    // Inputs that are directories are deleted recursively. Inputs that are
                    // still present as files are deleted as files.
                    foreach (string file in InputFiles.Where(f => Directory.Exists(f)))
                    {
                        Directory.Delete(file, true);
                    }
                    foreach (string file in InputFiles.Where(f => File.Exists(f)))
                    {
                        // when we selected this option the zip files might be read-only and thus won't be deleted
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }
                }
                // The salt and hash are replaced with zeroed arrays, so the fields no longer hold
                // the derived key once compression ends.
                _hash = new byte[32];
                _salt = new byte[32];
            }

            private void HashPassword(string password)
            {
                // Each compression gets a new random salt, so the same password gives a different
                // archive key every time.
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                _salt = new byte[32];
                rng.GetBytes(_salt);
                // Uses 10,000 iterations with the default HMAC-SHA1. RetrieveHash must use the
                // same count and length, or the rebuilt password will not match.
                Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, _salt) { IterationCount = 10000 };
                _hash = pbkdf2.GetBytes(20);
            }

            /// <summary>
            /// Works like HashPassword but takes the salt read from the trailer instead of making a
            /// new one.
            /// </summary>
            private void RetrieveHash(string password, byte[] salt)
            {
                Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt) { IterationCount = 10000 };
                _hash = pbkdf2.GetBytes(20);
            }

            #region Event Methods

            /// <summary>
            /// The handler is copied to a local so that an unsubscribe between the null check and
            /// the call cannot cause a NullReferenceException; OnProgress and OnFinished follow the
            /// same pattern.
            /// </summary>
            protected virtual void OnStarted()
            {
                // Raise event
                var handler = Started;
                if (handler != null) handler(this);
            }

            protected virtual void OnProgress(ProgressEventArgs e)
            {
                // Raise event
                var handler = Progress;
                if (handler != null) handler(this, e);
            }

            protected virtual void OnFinished()
            {
                // Raise event
                var handler = Finished;
                if (handler != null) handler(this);
            }

            /// <summary>
            /// Setting Cancel here skips the file that is about to be compressed.
            /// </summary>
            private void Szc_FileCompressionStarted(object sender, FileNameEventArgs e)
            {
                if (_cancel)
                {
                    e.Cancel = true;
                }
            }

            /// <summary>
            /// PercentDone is updated and forwarded before the cancel check, so the last progress
            /// value still reaches listeners.
            /// </summary>
            private void Szc_Compressing(object sender, ProgressEventArgs e)
            {
                PercentDone = e.PercentDone;
                OnProgress(e);

                if (_cancel)
                {
                    e.Cancel = true;
                }
            }

            private void Sze_FileExtractionStarted(object sender, FileInfoEventArgs e)
            {
                if (_cancel)
                {
                    e.Cancel = true;
                }
            }

            private void Sze_Extracting(object sender, ProgressEventArgs e)
            {
                PercentDone = e.PercentDone;
                OnProgress(e);

                if (_cancel)
                {
                    e.Cancel = true;
                }
            }

            /// <summary>
            /// Looks for the first free name of the form "name (i).ext", with i from 1 to 998. If
            /// "C:\out\a.txt" and "C:\out\a (1).txt" both exist, the file goes to "C:\out\a
            /// (2).txt". If all are taken, the last name tried is used.
            /// </summary>
            private void Sze_OnFileExists(object sender, FileOverwriteEventArgs fileOverwriteEventArgs)
            {
                string name = String.Empty;
                for (int i = 1; i < 999; ++i)
                {
                    name = fileOverwriteEventArgs.FileName;
                    if (i > 0)
                    {
                        name = string.Format("{0} ({1}){2}", Path.Combine(Path.GetDirectoryName(name),
                                                                          Path.GetFileNameWithoutExtension(name)), i,
                                             Path.GetExtension(name));
                    }
                    if (!File.Exists(name) && !Directory.Exists(name))
                    {
                        break;
                    }
                }
                // Cancel set to false together with a changed FileName tells the extractor to
                // write the file under the new name.
                fileOverwriteEventArgs.Cancel = false;
                fileOverwriteEventArgs.FileName = name;
            }

            #endregion

        }
    }
}
