/*
 * IFileInfo that either wraps a real FileInfo or, when built with no arguments, serves the values
 * assigned through its setters. Each getter prefers the wrapped FileInfo and reads the stored
 * field only when there is no FileInfo. Name has no fallback and is null in that case.
 */
using System;
using System.IO;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    public class FileInfoWrapper : IFileInfo
    {
        private readonly FileInfo _fileInfo;
        private string _fullName;
        private long _length;
        private DateTime _lastWriteTime;

        public string Name => _fileInfo?.Name;

        public string FullName
        {
            get => _fileInfo?.FullName ?? _fullName;
            set => _fullName = value;
        }

        public long Length
        {
            get => _fileInfo?.Length ?? _length;
            set => _length = value;
        }

        public DateTime LastWriteTime
        {
            get => _fileInfo?.LastWriteTime ?? _lastWriteTime;
            set => _lastWriteTime = value;
        }

        public FileInfoWrapper()
        {
        }

        public FileInfoWrapper(string fileName)
        {
            _fileInfo = new FileInfo(fileName);
        }

        public FileInfoWrapper(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }
    }
}
