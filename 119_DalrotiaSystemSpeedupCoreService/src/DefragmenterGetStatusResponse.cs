using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Value type, so it is copied on assignment; percentages are rounded to one decimal place.
    /// </summary>
    [Serializable]
    public struct Fragmentation
    {
        /// <summary>
        /// highly fragmented files
        /// </summary>
        public long FragmentedFiles { get; set; }
        /// <summary>
        /// overall files, incl. unfragmented
        /// </summary>
        public long TotalFiles { get; set; }
        /// <summary>
        /// total bytes, of highly fragmented files
        /// </summary>
        public long FragmentedSpace { get; set; }
        /// <summary>
        /// total size, incl. unfragmented
        /// </summary>
        public long TotalSpace { get; set; }
        /// <summary>
        /// max file fragments count
        /// </summary>
        public long FragmentsMax { get; set; }
        /// <summary>
        /// total file fragments count
        /// </summary>
        public long FragmentsTotal { get; set; }
        /// <summary>
        /// simply dump all values, to allow checking defragmenter backend results
        /// </summary>
        /// <returns>combined values to string</returns>
        public override string ToString()
        {
            // Shows the counts next to the combined percentage for log checks.
            return $"Files:{FragmentedFiles}/{TotalFiles}, Space:{FragmentedSpace}/{TotalSpace} = {Combined}%";
        }
        /// <summary>
        /// percentage of highly fragmented items
        /// </summary>
        public float FilePercent => (int)Math.Round((TotalFiles > 0 ? (double)FragmentedFiles / TotalFiles : 0) * 1000) / 10f;
        /// <summary>
        /// combined percentage on filesystem
        /// </summary>
        public float SpacePercent => (int)Math.Round((TotalSpace > 0 ? (double)FragmentedSpace / TotalSpace : 0) * 1000) / 10f;
        /// <summary>
        /// average file fragments count
        /// </summary>
        public float FragmentsPerFile => (int)Math.Round((FragmentedFiles > 0 ? (double)FragmentsTotal / FragmentedFiles : 0) * 10) / 10f;
        /// <summary>
        /// percentage of how optimized the drive is
        /// </summary>
        public float Combined => (int)Math.Round((FilePercent + SpacePercent) / 2 * 10) / 10f;
        /// <summary>
        /// classification for frontend
        /// </summary>
        public FragmentationState FragmentationState
        {
            // Low when the combined percentage is under 1, or when there are few fragments (under
            // 100 files, under 10 max, under 3 per file). Med when it is under 7.5, or when
            // fragments are moderate. High otherwise. Example: 50 files, max 8, 2.5 per file gives
            // Low even at 20%.
            get
            {
                if (Combined < 1 || (FragmentedFiles < 100 && FragmentsMax < 10 && FragmentsPerFile < 3 ))
                {
                    return FragmentationState.Low;
                }
                if (Combined < 7.5 || (FragmentsMax < 15 && FragmentsPerFile < 4))
                {
                    return FragmentationState.Med;
                }
                return FragmentationState.High;
            }
        }
    }

    /// <summary>
    /// Per-drive defrag state; the stage index is bounded by the stage list of Mode.
    /// </summary>
    [Serializable]
    public class DefragmenterDriveStatus
    {
        protected long _itemsCount = 0;
        protected Fragmentation _fragmentation;
        /// <summary>
        /// Starts at 1, because index 0 means canceled.
        /// </summary>
        protected int  _currentStageIndex = 1;

        public DefragmenterDriveStatus()
        {
        }

        /// <summary>
        /// Copies the backing fields directly, so the setter guards are bypassed.
        /// </summary>
        public DefragmenterDriveStatus Clone()
        {
            var result = new DefragmenterDriveStatus()
            {
                Drive = Drive,
                Mode = Mode,
                StageProgress = StageProgress,
                _currentStageIndex = _currentStageIndex,
                _itemsCount = _itemsCount,
                _fragmentation = _fragmentation
            };
            return result;
        }

        /// <summary>
        /// the progress percentage of the current stage
        /// </summary>
        public float StageProgress
        {
            get; set;
        }

        /// <summary>
        /// the drive letter
        /// </summary>
        public char Drive
        {
            get; set;
        }

        /// <summary>
        /// the mode used to defragment the drive
        /// </summary>
        public DefragmenterMode Mode
        {
            get; set;
        }

        /// <summary>
        /// the stage types of the drive
        /// </summary>
        public StageType[] OptimizationStages
        {
            get
            {
                // Looks up the stage list of Mode; a mode with no entry throws from the lookup.
                return ProgressStages.StagesPerMode[Mode];
            }
        }

        /// <summary>
        /// the currently selected stage
        /// </summary>
        public StageType CurrentStage
        {
            get
            {
                try
                {
                    // An index that is out of range falls back to the last stage and logs, instead
                    // of throwing.
                    return OptimizationStages[CurrentStageIndex];
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Optimizer, "CurrentStageIndex out of range: " + LogString + " -> " + ex.Message);
                    return OptimizationStages.Last();
                }
            }
        }

        /// <summary>
        /// index of the active progress, frontend shows also info how we got there
        /// </summary>
        public int CurrentStageIndex
        {
            get
            {
                return _currentStageIndex;
            }
            set
            {
                // A value out of range is clamped to the last stage rather than rejected; -1
                // becomes Length-1.
                if (value < 0 || value >= OptimizationStages.Length)
                {
                    Log.Error(LogModule.Optimizer, "CurrentStageIndex out of range: "+value+" "+LogString);
                    _currentStageIndex =  OptimizationStages.Length - 1;
                    return;
                }
                _currentStageIndex = value;
            }
        }

        /// <summary>
        /// This function returns the total progress of all finished stages and the progress of the current stage.
        /// </summary>
        public float TotalProgress
        {
            get
            {
                // Only indices from 4 on count as progress; earlier stages report 0. Example: 5
                // script stages, index 6, StageProgress 50 gives 20*2+10 = 50%.
                if (OptimizationStages.Length > 0)
                {
                    if (CurrentStageIndex >= 4)
                    {
                        float current_progress = 100f / ProgressStages.ScriptStages(Mode);
                        float progress = StageProgress * current_progress / 100;
                        float total_progress = (current_progress * (CurrentStageIndex - 4)) + progress;
                        // Capped at 100 in case the index runs past the scripted stages.
                        return Math.Min(100, total_progress);
                    }
                }
                else
                {
                    Log.Error(LogModule.Optimizer, "OptimizationStages missing: " + LogString);
                }

                return 0;
            }
        }

        /// <summary>
        /// if the scripted part of tool finished (not final progress)
        /// </summary>
        public bool IsAnalyzed => CurrentStageIndex >= ProgressStages.ScriptEndIndex(DefragmenterMode.Analysis);

        /// <summary>
        /// if whole tool finished, ready to query status of next drive or tool itself
        /// </summary>
        public bool IsFinished => CurrentStage == StageType.Finish || IsCanceled;

        /// <summary>
        /// Cenel Now button pressed <br/>
        /// Note there can be conditions like scriptfile write error when analysis data is wrong
        /// </summary>
        public bool IsCanceled => CurrentStageIndex == 0;

        /// <summary>
        /// True if the not started protections of the current drive delayed due to any other process.
        /// </summary>
        public bool IsQueued => CurrentStage == StageType.Queued;

        /// <summary>
        /// Neither queued nor at the finish stage
        /// </summary>
        public bool InProgress => !IsQueued && CurrentStage != StageType.Finish;

        /// <summary>
        /// If this status analysis or not
        /// </summary>
        public bool AnalysingMode => Mode == DefragmenterMode.Analysis;

        /// <summary>
        /// If this status optimization(calculation, boot time or normal) or not
        /// </summary>
        public bool OptimizingMode => Mode != DefragmenterMode.Analysis;

        public void SetFinished()
        {
            // Skips drives that are already finished or canceled, so a cancel is never
            // overwritten.
            if (IsFinished == false)
            {
                CurrentStageIndex = ProgressStages.FinishedIndex(Mode);
            }
        }

        public void SetCanceled()
        {
            // A finished drive stays finished; only an active drive can be canceled.
            if (IsFinished == false)
            {
                CurrentStageIndex = 0;
            }
        }

        /// <summary>
        /// frontend can show the Median-label, and the amount of fragmented files
        /// </summary>
        public long ItemsCount
        {
            get => _itemsCount;
            set
            {
                // Before analysis ends, only an increase is kept; once analyzed, any value is
                // accepted.
                if (value > _itemsCount || IsAnalyzed) // don't touch on defragmentation steps
                {
                    _itemsCount = value;
                }
            }
        }

        /// <summary>
        /// for getting one overall fragmentation percentage
        /// </summary>
        public Fragmentation Fragmentation
        {
            get => _fragmentation;
            set
            {
                // Before analysis ends, only a higher Combined replaces the stored value; after
                // that, any value does.
                if (value.Combined > _fragmentation.Combined || IsAnalyzed) // don't touch on defragmentation steps
                {
                    _fragmentation = value;
                }
            }
        }
        /// <summary>
        /// format state for easier finding state when throwing error
        /// </summary>
        public string LogString
        {
            // An invalid stored index is shown as "?" instead of indexing OptimizationStages.
            get => "drive status: " + Drive + ", " + Mode + ", " + CurrentStageIndex + "=" + (CurrentStageIndex >= 0 && CurrentStageIndex < OptimizationStages.Length ? OptimizationStages[CurrentStageIndex].ToString() : "?") + ", " + StageProgress + ", " + ItemsCount + ", (" + Fragmentation + ") [" + string.Join(",", OptimizationStages) + "]";
        }
    }

    [Serializable]
    public class DefragmenterGetStatusResponse : DefaultResponse
    {
        /// <summary>
        /// One status per drive, along with the requester of the defrag.
        /// </summary>
        public List<DefragmenterDriveStatus> Drives { get; set; }
        public  DefragRequester Requester { get; set; }
    }
}
