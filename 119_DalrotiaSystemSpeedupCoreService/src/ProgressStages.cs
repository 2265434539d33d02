/*
 * Fixed stage sequences for each defragmenter mode, looked up through StagesPerMode. Every
 * sequence opens with CreateBackup, Optimizations, StartScript and Analyse and closes with
 * FinishScript then Finished, so the helpers work from the array length alone.
 * QueryMftStart/QueryMftEnd surround the disk passes, so length grows with the number of passes: 6
 * stages in the automatic modes, 33 for system files.
 */
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public static class ProgressStages
    {
        #region member vars

        /// <summary>
        /// Ten stages; positions 4 to 8 lie between Analyse and Finished, so ScriptStages(Analysis)
        /// is 5.
        /// </summary>
        private static readonly StageType[] StagesAnalyse =
        {
            StageType.CreateBackup,
            StageType.Optimizations,
            StageType.StartScript,
            StageType.Analyse,
            StageType.QueryMftStart,
            StageType.QueryMft,
            StageType.Repair,
            StageType.QueryMftEnd,
            StageType.FinishScript,
            StageType.Finished,
        };

        /// <summary>
        /// Fifteen stages; after the repair pass come Compact and MftDefrag, which gives
        /// FinishedIndex 14.
        /// </summary>
        private static readonly StageType[] StagesRepair =
        {
            StageType.CreateBackup,
            StageType.Optimizations,
            StageType.StartScript,
            StageType.Analyse,
            StageType.QueryMftStart,
            StageType.QueryMft,
            StageType.Repair,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.QueryMftEnd,
            StageType.Compact,
            StageType.MftDefrag,
            StageType.QueryMftEnd,
            StageType.FinishScript,
            StageType.Finished,
        };

        /// <summary>
        /// Six stages with nothing between Analyse and FinishScript, so index 4 is already
        /// FinishScript and ScriptStages returns 1.
        /// </summary>
        private static readonly StageType[] StagesFullAuto =
        {
            StageType.CreateBackup,
            StageType.Optimizations,
            StageType.StartScript,
            StageType.Analyse,
            StageType.FinishScript,
            StageType.Finished,
        };

        /// <summary>
        /// Thirty-three stages, the longest sequence: repeated query brackets around system and
        /// data defragmentation passes give FinishedIndex 32 and ScriptStages 28.
        /// </summary>
        private static readonly StageType[] StagesFullSystem =
        {
            StageType.CreateBackup,
            StageType.Optimizations,
            StageType.StartScript,
            StageType.Analyse,
            StageType.QueryMftStart,
            StageType.QueryMft,
            StageType.Repair,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.SystemDefrag,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.SystemDefrag,
            StageType.SystemDefrag,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.DataDefrag,
            StageType.SystemDefrag,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.SystemDefrag,
            StageType.SystemDefrag,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.SystemDefrag,
            StageType.SystemDefrag,
            StageType.QueryMftEnd,
            StageType.FinishScript,
            StageType.Finished,
        };

        /// <summary>
        /// Twenty-one stages: the repair pass followed by three system defragmentation passes, so
        /// FinishedIndex is 20.
        /// </summary>
        private static readonly StageType[] StagesFullData =
        {
            StageType.CreateBackup,
            StageType.Optimizations,
            StageType.StartScript,
            StageType.Analyse,
            StageType.QueryMftStart,
            StageType.QueryMft,
            StageType.Repair,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.SystemDefrag,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.SystemDefrag,
            StageType.SystemDefrag,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.SystemDefrag,
            StageType.SystemDefrag,
            StageType.QueryMftEnd,
            StageType.FinishScript,
            StageType.Finished,
        };

        /// <summary>
        /// Fourteen stages ending in Compact and Trim; StagesPerMode maps both GeneralDefragment
        /// and BootSSDPower to this one array.
        /// </summary>
        private static readonly StageType[] StagesFullSSD =
        {
            StageType.CreateBackup,
            StageType.Optimizations,
            StageType.StartScript,
            StageType.Analyse,
            StageType.QueryMftStart,
            StageType.QueryMft,
            StageType.Repair,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.Compact,
            StageType.Trim,
            StageType.QueryMftEnd,
            StageType.FinishScript,
            StageType.Finished,
        };

        /// <summary>
        /// Same six stages as StagesFullAuto, but a separate array, mapped to AutomaticDefragment.
        /// </summary>
        private static readonly StageType[] StagesBootAuto =
        {
            StageType.CreateBackup,
            StageType.Optimizations,
            StageType.StartScript,
            StageType.Analyse,
            StageType.FinishScript,
            StageType.Finished,
        };

        /// <summary>
        /// Same fourteen stages as StagesFullSSD, kept as its own array for BootSSD.
        /// </summary>
        private static readonly StageType[] StagesBootSSD =
        {
            StageType.CreateBackup,
            StageType.Optimizations,
            StageType.StartScript,
            StageType.Analyse,
            StageType.QueryMftStart,
            StageType.QueryMft,
            StageType.Repair,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.Compact,
            StageType.Trim,
            StageType.QueryMftEnd,
            StageType.FinishScript,
            StageType.Finished,
        };

        /// <summary>
        /// Eighteen stages: after repair, a FreeSpace plus system defrag pass and then a data plus
        /// system defrag pass.
        /// </summary>
        private static readonly StageType[] StagesBootHDD =
        {
            StageType.CreateBackup,
            StageType.Optimizations,
            StageType.StartScript,
            StageType.Analyse,
            StageType.QueryMftStart,
            StageType.QueryMft,
            StageType.Repair,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.FreeSpace,
            StageType.SystemDefrag,
            StageType.QueryMftEnd,
            StageType.QueryMftStart,
            StageType.DataDefrag,
            StageType.SystemDefrag,
            StageType.QueryMftEnd,
            StageType.FinishScript,
            StageType.Finished,
        };

        /// <summary>
        /// Maps each of the ten listed modes to its sequence by reference, so two modes can share
        /// one array. All three helpers throw KeyNotFoundException for a mode not listed here.
        /// </summary>
        public static readonly Dictionary<DefragmenterMode, StageType[]> StagesPerMode = new Dictionary
            <DefragmenterMode, StageType[]>
        {
            {DefragmenterMode.Analysis, StagesAnalyse},
            {DefragmenterMode.Repair, StagesRepair},
            {DefragmenterMode.AutomaticOptimization, StagesFullAuto},
            {DefragmenterMode.SystemFilesOptimization, StagesFullSystem},
            {DefragmenterMode.FullDefragment, StagesFullData},
            {DefragmenterMode.GeneralDefragment, StagesFullSSD},
            {DefragmenterMode.AutomaticDefragment, StagesBootAuto},
            {DefragmenterMode.BootSSD, StagesBootSSD},
            {DefragmenterMode.BootHDD, StagesBootHDD},
            {DefragmenterMode.BootSSDPower, StagesFullSSD},
        };
        
        /// <summary>
        /// Position of the first stage after the four shared opening stages in every sequence.
        /// </summary>
        public const int ScriptStartIndex = 4;
        #endregion

        #region public methods

        /// <summary>
        /// Counts the stages from ScriptStartIndex up to but not including Finished, which is
        /// length minus 5; for Analysis, 9 - 4 = 5.
        /// </summary>
        public static int ScriptStages(DefragmenterMode mode)
        {
            return FinishedIndex(mode) - ScriptStartIndex;
        }

        /// <summary>
        /// Every sequence ends with FinishScript, Finished, so length minus 2 is the FinishScript
        /// position, for example 8 for Analysis.
        /// </summary>
        public static int ScriptEndIndex(DefragmenterMode mode)
        {
            return StagesPerMode[mode].Length - 2;
        }

        /// <summary>
        /// Last position, which holds Finished in every sequence: 5 for the automatic modes and 32
        /// for SystemFilesOptimization.
        /// </summary>
        public static int FinishedIndex(DefragmenterMode mode)
        {
            return StagesPerMode[mode].Length - 1;
        }
    }
    #endregion
}
