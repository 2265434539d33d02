using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library.Defragmenter;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Progress and result state of one drive. The valid stage indexes depend on Mode, so Mode has
    /// to be set before CurrentStageIndex.
    /// </summary>
    [Serializable]
    public class DefragmenterDriveStatus
    {
        public DefragmenterDriveStatus()
        {
        }

        protected long _itemsCount = 0;
        protected float _fragmentation = 0;
        /// <summary>
        /// Starts at 1 because index 0 marks a canceled job.
        /// </summary>
        protected Int32 _currentStageIndex = 1;

        public DefragmenterDriveStatus Clone()
        {
            // Copies the backing fields directly, so the range check and the never-decrease guards
            // are skipped and the clone keeps the exact state.
            return new DefragmenterDriveStatus()
            {
                Drive = Drive,
                Mode = Mode,
                StageProgress = StageProgress,
                ProgressBitmap = ProgressBitmap,
                _currentStageIndex = this._currentStageIndex,
                _itemsCount = this._itemsCount,
                _fragmentation = this._fragmentation
            };
        }


        /// <summary>
        /// Round 1, 2, 3 with reposition, Round 2 and 3 with relocation. Everyone represents an item in the progress bar.
        /// </summary>
        public Int32 ProgressBitmap { get; set; }
        /// <summary>
        /// Progress of the current stage 0.0% -100.0%
        /// </summary>
        public Single StageProgress { get; set; }

        /// <summary>
        /// Logical drive character.
        /// </summary>
        public Char Drive { get; set; }

        /// <summary>
        /// Defragmenter mode
        /// </summary>
        public DefragmenterMode Mode { get; set; }

        /// <summary>
        /// List of the progress stages
        /// </summary>
        public StageType[] OptimizationStages
        {
            get
            {
                return ProgressStages.StagesPerMode[Mode];
            }
        }

        /// <summary>
        /// Name of the current stage.
        /// </summary>
        public StageType CurrentStage
        {
            get
            {
                try
                {
                    // Falls back to the last stage on an invalid index, so status display keeps
                    // working.
                    return OptimizationStages[CurrentStageIndex];
                }
                catch (System.Exception exc)
                {
                    Log.Error(LogModule.Defragmenter, "CurrentStageIndex out of range: " + LogString + " -> " + exc.Message);
                    return OptimizationStages.Last();
                }
            }
        }

        /// <summary>
        /// Number of current stage starting 1
        /// </summary>
        public Int32 CurrentStageIndex
        {
            get
            {
                return _currentStageIndex;
            }
            set
            {
                // An out-of-range index is logged and clamped to the last stage instead of
                // throwing. Index 0 is allowed and means canceled.
                if (value < 0 || value >= OptimizationStages.Length)
                {
                    Log.Error(LogModule.Defragmenter, "CurrentStageIndex out of range: " + value + " " + LogString);
                    _currentStageIndex = OptimizationStages.Length - 1;
                    return;
                }

                _currentStageIndex = value;
            }
        }

        /// <summary>
        /// Returns the progress of the job for this drive
        /// Calculation also includes the number of remaining jobs
        /// in the job queue when only one drive is requested
        /// 0.0% -100.0%
        /// </summary>
        public Single TotalProgress
        {
            get
            {
                if (OptimizationStages.Length > 0)
                {
                    // Stages before ScriptStartIndex add no progress, so the total stays 0 until
                    // the scripted stages begin.
                    if (CurrentStageIndex >= ProgressStages.ScriptStartIndex)
                    {
                        // For example, with 4 script stages each stage covers 25%. One stage past
                        // the start at StageProgress 50 gives 25 + 12.5 = 37.5%.
                        Single segmentSize = 100f / ProgressStages.ScriptStages(Mode);
                        Single segmentProcess = StageProgress * segmentSize / 100f;
                        Single percent = segmentSize * (CurrentStageIndex - ProgressStages.ScriptStartIndex) + segmentProcess;
                        // Capped at 100 so stage indexes beyond the script range cannot push the
                        // total over 100%.
                        return (Math.Min(100f, percent));
                    }
                }
                else
                {
                    Log.Error(LogModule.Defragmenter, "OptimizationStages missing: " + LogString);
                }
                return (0f);
            }
        }

        /// <summary>
        /// No more pre analyse necessary as if the last stage is in progress.
        /// </summary>
        public Boolean IsAnalyzed
        {
            get
            {
                // Compared against the end of the Analyse stages whatever the current Mode is.
                return (CurrentStageIndex >= ProgressStages.ScriptEndIndex(DefragmenterMode.Analyze));
            }
        }

        /// <summary>
        /// No more work to do
        /// </summary>
        public Boolean IsFinished
        {
            get
            {
                return ((CurrentStage == StageType.Done) ||
                        (IsCanceled));
            }
        }

        /// <summary>
        /// Stopped by user
        /// </summary>
        public Boolean IsCanceled
        {
            get
            {
                // The only encoding of cancellation is stage index 0.
                return (CurrentStageIndex == 0);
            }
        }

        /// <summary>
        /// Still not proceeding
        /// </summary>
        public Boolean IsQueued
        {
            get
            {
                return (CurrentStage == StageType.Queued);
            }
        }

        /// <summary>
        /// Started is true otherwise false
        /// </summary>
        public Boolean InProgress
        {
            get
            {
                return (!IsQueued && (CurrentStage != StageType.Done));
            }
        }

        public Boolean AnalysingMode
        {
            get
            {
                return (Mode == DefragmenterMode.Analyze);
            }
        }

        public Boolean OptimizingMode
        {
            get
            {
                return (Mode != DefragmenterMode.Analyze);
            }
        }

        public void SetFinished()
        {
            // Does nothing once finished or canceled, so a canceled job is never turned into a
            // finished one.
            if (!IsFinished)
            {
                CurrentStageIndex = ProgressStages.FinishedIndex(Mode);
            }
        }

        public void SetCanceled()
        {
            // Does nothing once finished, so a finished job cannot be marked canceled afterwards.
            if (!IsFinished)
            {
                CurrentStageIndex = 0;
            }
        }

        /// <summary>
        /// Number of fragmented or not movable items.
        /// After a defrag this number is updated
        /// </summary>
        public long ItemsCount
        {
            set
            {
                // prevent some weird fw specific messages
                if ((value > _itemsCount) || IsAnalyzed)
                {
                    _itemsCount = value;
                }
            }
            get
            {
                return _itemsCount;
            }
        }

        /// <summary>
        /// Fragmentation or Stability index
        /// </summary>
        public float Fragmentation
        {
            get
            {
                return _fragmentation;
            }
            set
            {
                // prevent some weird fw specific messages
                if ((value > _fragmentation) || IsAnalyzed)
                {
                    _fragmentation = value;
                }
            }
        }

        public string LogString
        {
            get
            {
                return ("drive status: " + Drive + ", " + Mode + ", " + CurrentStageIndex + "=" + (CurrentStageIndex >= 0 && CurrentStageIndex < OptimizationStages.Length ? OptimizationStages[CurrentStageIndex].ToString() : "?") + ", " + StageProgress + ", " + ItemsCount + ", (" + Fragmentation + ") [" + string.Join(",", OptimizationStages) + "]");
            }
        }

    }

    [Serializable]
    public class DefragmenterGetStatusResponse : DefaultResponse
    {
        /// <summary>
        /// One status entry per drive in the job.
        /// </summary>
        public List<DefragmenterDriveStatus> Drives { get; set; }
        public DefragRequester Requester { get; set; }
    }

    [Serializable]
    public class DefragmenterGetStatisticsResponseItem
    {
        public Int64 Id { get; set; }
        public string Drive { get; set; }
        public DateTime LastDefragmentation { get; set; }
    }

    [Serializable]
    public class DefragmenterGetStatisticsResponse : DefaultResponse
    {
        public List<DefragmenterGetStatisticsResponseItem> Drives { get; set; }
    }

}
