/*
 * Keeps items as files in one directory, with one serialized item in each randomly named .evt
 * file. EnumerateRecords lazily opens every file there as a record and skips files that cannot be
 * opened or parsed. TryAdd creates the directory when needed and writes a new file. Each returned
 * record keeps its file open, so the caller owns it and must dispose it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrotia.Common.Mixpanel.Logging;

namespace Dalrotia.Common.Mixpanel.Storage
{
    internal sealed class PersistentStorage<T> : IPersistentStorage<T> where T : class 
    {
        private readonly string _storagePath;
        private readonly IJsonConverter<T> _jsonConverter;
        private readonly ILogger _logger;

        public PersistentStorage(string storagePath, IJsonConverter<T> jsonConverter, ILogger logger)
        {
            _storagePath = storagePath;
            _jsonConverter = jsonConverter;
            _logger = logger;
        }

        public IEnumerable<IPersistentStorageRecord<T>> EnumerateRecords()
        {
            string[] files;
            try
            {
                // This runs on the first MoveNext, not when EnumerateRecords is called, and a
                // listing failure ends the sequence empty after logging.
                files = Directory.GetFiles(_storagePath);
            }
            catch (Exception error)
            {
                _logger.Error(error, "Failed to enumerate files in " + _storagePath);
                yield break;
            }

            // Every file is tried whatever its extension, and one still held open by another
            // record fails to open and is skipped.
            foreach (var file in files)
            {
                IPersistentStorageRecord<T> record;
                if (!PersistentStorageRecord<T>.TryLoad(file, _jsonConverter, _logger, out record))
                {
                    continue;
                }
                yield return record;
            }
        }

        public bool TryLoadRecord(string file, out IPersistentStorageRecord<T> record)
        {
            return PersistentStorageRecord<T>.TryLoad(file, _jsonConverter, _logger, out record);
        }

        public bool TryAdd(T item, out IPersistentStorageRecord<T> result)
        {
            if (!EnsureStorageDirectoryExists())
            {
                result = null;
                return false;
            }

            // A fresh GUID name, together with FileMode.CreateNew in the record, means an existing
            // file is never overwritten.
            var fileName = Guid.NewGuid().ToString();
            return PersistentStorageRecord<T>.TryCreate(Path.Combine(_storagePath, fileName + ".evt"), item, _jsonConverter, _logger, out result);
        }

        private bool EnsureStorageDirectoryExists()
        {
            try
            {
                Directory.CreateDirectory(_storagePath);
                return true;

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to create storage directory " + _storagePath);
                return false;
            }
        }
    }
}
