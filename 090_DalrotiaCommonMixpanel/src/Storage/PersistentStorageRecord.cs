/*
 * Ties one stored item to its file by keeping a FileStream open for the record's lifetime, shared
 * only for deletion. A loaded record opens read-only and parses the file, while a created record
 * writes a new file and stays writable. TrySave rewrites in place when it can; otherwise it writes
 * a .tmp copy, deletes the original and renames the copy, returning a different record.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using Dalrotia.Common.Mixpanel.Logging;

namespace Dalrotia.Common.Mixpanel.Storage
{
    internal sealed class PersistentStorageRecord<T> : IPersistentStorageRecord<T> where T : class
    {
        private const int DefaultBufferSize = 4096;

        private readonly FileStream _fileStream;
        private readonly StreamReader _streamReader;
        private readonly StreamWriter _streamWriter;
        private readonly T _item;
        private readonly IJsonConverter<T> _jsonConverter;
        private readonly ILogger _logger;
        /// <summary>
        /// This is an int rather than a bool so that Dispose can flip it atomically with
        /// Interlocked, and 1 means disposed.
        /// </summary>
        private int _isDisposed;

        private PersistentStorageRecord(string fileName, IJsonConverter<T> jsonConverter, ILogger logger)
        {
            _jsonConverter = jsonConverter;
            _logger = logger;
            try
            {
                // With no write rights, TrySave on a loaded record always takes the replacement
                // route. FileShare.Delete lets this handle delete or rename the file while other
                // opens for reading or writing fail.
                _fileStream = new FileStream(fileName, FileMode.Open, FileSystemRights.ReadData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.ReadAttributes | FileSystemRights.Delete | FileSystemRights.ReadPermissions, FileShare.Delete, DefaultBufferSize, FileOptions.None);
                _streamReader = new StreamReader(_fileStream, Encoding.UTF8);
                // A null from the converter means the JSON could not be parsed, and it is turned
                // into an exception so that TryLoad reports failure.
                var item = _jsonConverter.DeserializeObject(_streamReader.ReadToEnd());
                if (item == null)
                {
                    throw new InvalidOperationException("Failed to deserialize PersistentStorageRecord");
                }
                _item = item;
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        private PersistentStorageRecord(string fileName, T item, IJsonConverter<T> jsonConverter, ILogger logger)
        {
            _item = item;
            _jsonConverter = jsonConverter;
            _logger = logger;
            try
            {
                // CreateNew fails if the file exists. AutoFlush pushes each write to the file at
                // once, which TrySave relies on when it truncates at the stream position.
                _fileStream = new FileStream(fileName, FileMode.CreateNew, FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete, FileShare.Delete, DefaultBufferSize, FileOptions.None);
                _streamWriter = new StreamWriter(_fileStream, Encoding.UTF8) { AutoFlush = true };
                _streamWriter.Write(_jsonConverter.SerializeObject(item));
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public T Item
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("PersistentStorageRecord");
                }
                return _item;
            }
        }

        public string FileName
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("PersistentStorageRecord");
                }

                return _fileStream.Name;
            }
        }

        private bool IsDisposed
        {
            get { return _isDisposed == 1; }
        }

        public bool Delete()
        {
            try
            {
                // Marks the file for deletion through the open handle, and disposing then closes
                // that handle so the file goes away. The record is unusable after a successful
                // Delete.
                _fileStream.Delete();
                Dispose();
                return true;
            }
            catch (Exception error)
            {
                _logger.Error(error, "Unable to delete persistent storage record `" + _fileStream.Name + "`");
            }

            return false;
        }

        public bool Move(string newPath)
        {
            try
            {
                // Renames through the open handle without disposing, so the record keeps holding
                // the file.
                _fileStream.Move(newPath);

                return true;
            }
            catch (Exception error)
            {
                _logger.Error(error, $"Unable to move persistent storage record `{_fileStream.Name}` to new path: {newPath}");
            }

            return false;
        }

        public bool TrySave(out IPersistentStorageRecord<T> record)
        {
            // when file was originally opened using userspace .NET API Delete flag is not present, so we have to replace the file
            if (!_fileStream.CanWrite || !_fileStream.CanSeek)
            {
                return TrySaveReplace(out record);
            }

            // The in-place path returns this same record while the replacement path returns a new
            // one, so callers must continue with the out record.
            record = this;

            try
            {
                _fileStream.Seek(0, SeekOrigin.Begin);
                _streamWriter.Write(_jsonConverter.SerializeObject(_item));
                // Truncates leftover bytes when the new JSON is shorter; for example, with 120 old
                // bytes and 100 new bytes, 100 are kept.
                _fileStream.SetLength(_fileStream.Position);

                return true;
            }
            catch (Exception error)
            {
                _logger.Error(error, "Unable to save persistent storage record `" + _fileStream.Name + "`");
                return TrySaveReplace(out record);
            }
        }

        public void Dispose()
        {
            // Only the first call proceeds, so a repeated call, such as one after Delete, does
            // nothing.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) != 0)
            {
                return;
            }
            // The null checks cover a constructor that failed before these were assigned, and also
            // the fact that a loaded record has no writer and a created one has no reader.
            _streamReader?.Dispose();
            _streamWriter?.Dispose();

            _fileStream?.Dispose();
        }

        // Part of the IPersistentStorageRecord implementation but expressed as static method to avoid exceptions during construction
        public static bool TryLoad(string fileName, IJsonConverter<T> jsonConverter, ILogger logger, out IPersistentStorageRecord<T> result)
        {
            result = null;

            try
            {
                result = new PersistentStorageRecord<T>(fileName, jsonConverter, logger);
                return true;
            }
            catch (Exception error)
            {
                // Load failures are logged at Info level and reported as false with a null result.
                logger.Info("Unable to load persistent storage record " + fileName + ". Error: " + error.Message);

                return false;
            }
        }

        public static bool TryCreate(string fileName, T content, IJsonConverter<T> jsonConverter, ILogger logger, out IPersistentStorageRecord<T> result)
        {
            result = null;

            try
            {
                result = new PersistentStorageRecord<T>(fileName, content, jsonConverter, logger);
                return true;
            }
            catch (Exception error)
            {
                logger.Error($"Unable to create persistent storage record {fileName}. Error: {error}");

                return false;
            }
        }

        private bool TrySaveReplace(out IPersistentStorageRecord<T> newRecord)
        {
            try
            {
                return SaveReplace(out newRecord);
            }
            catch (Exception error)
            {
                _logger.Error($"Unable to save storage record by replacement. Error: {error}");
            }

            newRecord = null;
            return false;
        }

        private bool SaveReplace(out IPersistentStorageRecord<T> newRecord)
        {
            var fileName = FileName;
            var tempFileName = fileName + ".tmp";

            // to avoid losing original file we first create new file with temporary extension and then replace the original
            var originalContent = Item;
            // TryCreate uses CreateNew, so it fails if a stale .tmp file already exists, and the
            // original is left untouched.
            if (!TryCreate(tempFileName, originalContent, _jsonConverter, _logger, out newRecord))
            {
                return false;
            }

            // in case we can't delete original file we cleanup
            if (Delete())
            {
                // Delete disposes this record and closes its handle, which frees the original name
                // before the copy is renamed onto it. If the rename fails, the copy stays under
                // the .tmp name.
                return newRecord.Move(fileName);
            }

            // The original could not be deleted, so the copy is removed and the original stays as
            // it was.
            newRecord.Delete();
            return false;
        }
    }
}
