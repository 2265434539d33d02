// Core.Common.Library types that the Optimizer code uses and no first-commit file declares, written from their callers.
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Common.Library
{
    /// <summary>Sections reported as "ActiveProduct" Mixpanel events (the name, lower-cased, is the value sent).</summary>
    public enum FeatureUsedFeature
    {
        BootTimeOptimizer,
        PopupPromotion,
        PrivacyCleanupPopupShown,
        PrivacyIssuePopupShown,
        ScheduledStartupOptimization
    }
}

namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model
{
    /// <summary>How thoroughly a deletion method overwrites: one random pass, or a multi-pass military standard.</summary>
    public enum SafetyMode
    {
        Basic,
        Military
    }

    public delegate void FileShredderStartHandler(long totalFileSizes);
    public delegate void FileShredderFileProgressHandler(string fileName, long fileSize, int passes, long remainingData);
    public delegate void FileShredderFileSuccessHandler(string path);
    public delegate void FileShredderFileFailedHandler(string path, DeletionErrors reason);
    public delegate void FileShredderFinishedHandler(List<string> remainingPaths);

    /// <summary>What the host's shredder service uses of FileShredder.</summary>
    public interface IFileShredder
    {
        event FileShredderStartHandler OnStart;
        event FileShredderFileProgressHandler OnProgress;
        event FileShredderFileSuccessHandler OnDeleted;
        event FileShredderFileFailedHandler OnFailed;
        event FileShredderFinishedHandler OnFinished;

        void Cancel();
        bool IsBusy();
        bool Start(ShredderMethods method, List<string> paths, bool trimSSD, bool shredSSD, bool deleteHiddenSystem);
    }
}
