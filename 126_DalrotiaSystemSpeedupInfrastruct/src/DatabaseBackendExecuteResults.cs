// Result types of IDatabaseBackend/IDatabaseService that no SystemSpeedup file declares (the Optimizer's 034 has its own copies).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;

namespace Dalrotia.SystemSpeedup.Infrastructure.Database
{
    /// <summary>One row: column name to value.</summary>
    [Serializable]
    public class DatabaseBackendExecuteResultItem : Dictionary<string, string>
    {
        public DatabaseBackendExecuteResultItem() { }
        public DatabaseBackendExecuteResultItem(int capacity) : base(capacity) { }
        protected DatabaseBackendExecuteResultItem(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>Rows returned by a read.</summary>
    [Serializable]
    public class DatabaseBackendExecuteResults : List<DatabaseBackendExecuteResultItem>
    {
    }

    /// <summary>Totals of checked and achievable counts and sizes for one subcategory.</summary>
    public class ScannerSubcategorySummary
    {
        public long CheckedCount;
        public long AchievableCount;
        public long CheckedSize;
        public long AchievableSize;
    }
}

namespace Dalrotia.Optimizer.Common.Tools
{
    /// <summary>Holds the write lock of a ReaderWriterLockSlim until disposed.</summary>
    public sealed class WriteGuard : IDisposable
    {
        private readonly ReaderWriterLockSlim _lock;
        public WriteGuard(ReaderWriterLockSlim rwLock) { _lock = rwLock; _lock.EnterWriteLock(); }
        public void Dispose() => _lock.ExitWriteLock();
    }

    /// <summary>Holds the read lock of a ReaderWriterLockSlim until disposed.</summary>
    public sealed class ReadGuard : IDisposable
    {
        private readonly ReaderWriterLockSlim _lock;
        public ReadGuard(ReaderWriterLockSlim rwLock) { _lock = rwLock; _lock.EnterReadLock(); }
        public void Dispose() => _lock.ExitReadLock();
    }
}
