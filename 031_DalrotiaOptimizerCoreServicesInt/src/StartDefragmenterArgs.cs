/*
 * Defines the defragmenter messages. Each DefragmenterDrive pairs a drive letter with a mode, an
 * item count and a fragmentation value. A start request lists those drives with a requester, and a
 * cancel request names only the requester.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Core.Common.Library.Defragmenter;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class DefragmenterDrive
    {
        public char Drive { get; set; }

        public DefragmenterMode Mode { get; set; }

        public long ItemsCount { get; set; }

        public float Fragmentation { get; set; }
    }

    [Serializable]
    public class StartDefragmenterArgs : DefaultArgs
    {
        public DefragRequester Requester { get; set; }

        public List<DefragmenterDrive> Drives { get; set; }
    }

    [Serializable]
    public class CancelDefragmenterArgs : DefaultArgs
    {
        public DefragRequester Requester { get; set; }
    }

    /// <summary>
    /// Unlike the other types in this file, this one is not marked Serializable.
    /// </summary>
    public class DefragmenterProgressEventArgs : EventArgs
    {
        public float Progress { get; set; }
    }
}
