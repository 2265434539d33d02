/*
 * Lists, for each defragmenter script mode, the ordered progress markers a run passes through, and
 * derives from a mode's list the index where script stages begin, the index of the last script
 * marker and the index of the finish marker. Callers look a mode up in StagesPerMode and work with
 * positions in its array rather than with StageType values, because one value (BackupStorage,
 * BackupEventLog, ValidateVolumeConsistency) can appear many times in a single list. The index
 * helpers rely on two shape rules that every list here keeps: the first four entries are Start,
 * QueryUsbDevices, QueryJournalDevice and CalculateStages, and the last entry is ModeEnd.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Core.Common.Library.Defragmenter;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Holds no state beyond the static arrays and dictionary, which are built once on first use of
    /// the type, so every helper is a pure lookup over them.
    /// </summary>
    public static class ProgressStages
    {
        /// <summary>
        /// Eleven markers, so for the Analyze mode FinishedIndex is 10, ScriptEndIndex 9
        /// (RecreateProtectedFiles) and ScriptStages 10 - 3 = 7.
        /// </summary>
        private static readonly StageType[] StagesAnalyse = new[]
                {
                    StageType.Start,
                    StageType.QueryUsbDevices,
                    StageType.QueryJournalDevice,
                    StageType.CalculateStages,
                    StageType.BackupStorage,
                    StageType.BackupEndOfBand,
                    StageType.BackupSystemData,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.RecreateProtectedFiles,
                    StageType.ModeEnd
                };

        /// <summary>
        /// Sixteen markers: for Defrag, FinishedIndex is 15 and ScriptStages 12. Repeated values
        /// such as the two BackupStorage entries near the end are separate positions, so dropping
        /// one lowers the count reported for the mode.
        /// </summary>
        private static readonly StageType[] StagesRepair = new[]
                {
                    StageType.Start,
                    StageType.QueryUsbDevices,
                    StageType.QueryJournalDevice,
                    StageType.CalculateStages,
                    StageType.BackupStorage,
                    StageType.BackupEndOfBand,
                    StageType.BackupSystemData,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.DefragmentSourceVolume,
                    StageType.DefragmentProtectedFiles,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.BackupStorage,
                    StageType.RecreateProtectedFiles,
                    StageType.ModeEnd
                };

        /// <summary>
        /// Six markers: the common four-entry prefix, then RecreateProtectedFiles and ModeEnd.
        /// </summary>
        private static readonly StageType[] StagesFullAuto = new[]
                {
                    StageType.Start,
                    StageType.QueryUsbDevices,
                    StageType.QueryJournalDevice,
                    StageType.CalculateStages,
                    StageType.RecreateProtectedFiles,
                    StageType.ModeEnd
                };

        /// <summary>
        /// The longest list, with thirty-one markers: for SmartDisk, FinishedIndex is 30,
        /// ScriptEndIndex 29 and ScriptStages 27.
        /// </summary>
        private static readonly StageType[] StagesFullSystem = new[]
                {
                    StageType.Start,
                    StageType.QueryUsbDevices,
                    StageType.QueryJournalDevice,
                    StageType.CalculateStages,
                    StageType.BackupStorage,
                    StageType.BackupEndOfBand,
                    StageType.BackupSystemData,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.BackupStorage,
                    StageType.ValidateVolumeConsistency,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.ValidateVolumeConsistency,
                    StageType.ValidateVolumeConsistency,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.BackupStorage,
                    StageType.RecreateEndOfBand,
                    StageType.BackupStorage,
                    StageType.ValidateVolumeConsistency,
                    StageType.ValidateVolumeConsistency,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.ValidateVolumeConsistency,
                    StageType.ValidateVolumeConsistency,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.BackupStorage,
                    StageType.RecreateProtectedFiles,
                    StageType.ModeEnd
                };

        /// <summary>
        /// Twenty-four markers: for SmartData, FinishedIndex is 23 and ScriptStages 20.
        /// </summary>
        private static readonly StageType[] StagesFullData = new[]
                {
                    StageType.Start,
                    StageType.QueryUsbDevices,
                    StageType.QueryJournalDevice,
                    StageType.CalculateStages,
                    StageType.BackupStorage,
                    StageType.BackupEndOfBand,
                    StageType.BackupSystemData,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.ValidateVolumeConsistency,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.ValidateVolumeConsistency,
                    StageType.ValidateVolumeConsistency,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.BackupStorage,
                    StageType.ValidateVolumeConsistency,
                    StageType.ValidateVolumeConsistency,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.BackupStorage,
                    StageType.RecreateProtectedFiles,
                    StageType.ModeEnd
                };

        /// <summary>
        /// Fifteen markers: for FlashRecovery, FinishedIndex is 14 and ScriptStages 11.
        /// </summary>
        private static readonly StageType[] StagesFullSSD = new[]
                {
                    StageType.Start,
                    StageType.QueryUsbDevices,
                    StageType.QueryJournalDevice,
                    StageType.CalculateStages,
                    StageType.BackupStorage,
                    StageType.BackupEndOfBand,
                    StageType.BackupSystemData,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.ValidateVolumeConsistency,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.BackupStorage,
                    StageType.RecreateProtectedFiles,
                    StageType.ModeEnd
                };

        /// <summary>
        /// Holds the same six markers as StagesFullAuto.
        /// </summary>
        private static readonly StageType[] StagesBootAuto = new[]
                {
                    StageType.Start,
                    StageType.QueryUsbDevices,
                    StageType.QueryJournalDevice,
                    StageType.CalculateStages,
                    StageType.RecreateProtectedFiles,
                    StageType.ModeEnd
                };

        /// <summary>
        /// Fifteen markers. Unlike the other lists, no RecreateProtectedFiles precedes ModeEnd, so
        /// for HalfAnalyze ScriptEndIndex 13 lands on a BackupStorage marker.
        /// </summary>
        private static readonly StageType[] StagesBootSSD = new[]
                {
                    StageType.Start,
                    StageType.QueryUsbDevices,
                    StageType.QueryJournalDevice,
                    StageType.CalculateStages,
                    StageType.BackupStorage,
                    StageType.BackupEndOfBand,
                    StageType.BackupSystemData,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.DefragmentSourceVolume,
                    StageType.DefragmentSystemData,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.BackupStorage,
                    StageType.ModeEnd
                };

        /// <summary>
        /// Fifteen markers: for BootTime, FinishedIndex is 14, ScriptEndIndex 13
        /// (RecreateProtectedFiles) and ScriptStages 11.
        /// </summary>
        private static readonly StageType[] StagesBootHDD = new[]
                {
                    StageType.Start,
                    StageType.QueryUsbDevices,
                    StageType.QueryJournalDevice,
                    StageType.CalculateStages,
                    StageType.BackupStorage,
                    StageType.BackupEndOfBand,
                    StageType.BackupSystemData,
                    StageType.BackupEventLog,
                    StageType.BackupStorage,
                    StageType.BackupStorage,
                    StageType.RecreateEndOfBand,
                    StageType.BackupStorage,
                    StageType.BackupStorage,
                    StageType.RecreateProtectedFiles,
                    StageType.ModeEnd
                };

        /// <summary>
        /// All three index helpers read only this table, so a mode with no entry makes each of them
        /// throw KeyNotFoundException. A duplicate key in the initializer would throw while the
        /// type initializes, which surfaces as a TypeInitializationException on any access to
        /// ProgressStages.
        /// </summary>
        public static readonly Dictionary<DefragmenterMode, StageType[]> StagesPerMode =
            new Dictionary<DefragmenterMode, StageType[]>()
                {
                    // Keyed by the host's script modes: each stage list under the mode whose script does that work.
                    // StagesFullAuto and StagesBootAuto (analysis only) have no script mode.
                    {DefragmenterMode.Analyze, StagesAnalyse},
                    {DefragmenterMode.Defrag, StagesRepair},
                    {DefragmenterMode.SmartDisk, StagesFullSystem},
                    {DefragmenterMode.SmartData, StagesFullData},
                    {DefragmenterMode.FlashRecovery, StagesFullSSD},
                    {DefragmenterMode.HalfAnalyze, StagesBootSSD},
                    {DefragmenterMode.BootTime, StagesBootHDD},
                };

        /// <summary>
        /// This method returns the number of script stages of the mode
        /// </summary>
        public static int ScriptStages(DefragmenterMode mode)
        {
            // Counts the positions after ScriptStartIndex up to and including the finish marker,
            // which is Length - 4. For SmartDisk's 31 markers that is 30 - 3 = 27, and for
            // Analyze's 11 it is 7.
            return FinishedIndex(mode) - ScriptStartIndex;
        }

        /// <summary>
        /// Fixed at 3, the position of CalculateStages in every list. It ignores the mode, so the
        /// shared four-entry prefix must stay in place, or ScriptStages and any position counted
        /// from here shift by the difference.
        /// </summary>
        public static int ScriptStartIndex
        {
            get { return 3; }
        }

        /// <summary>
        /// Returns the second-to-last position, the entry just before ModeEnd: 9 for Analyze's 11
        /// markers and 13 for BootTime's 15. A list shorter than two entries would give a negative
        /// index.
        /// </summary>
        public static int ScriptEndIndex(DefragmenterMode mode)
        {
            // Index of the last marker before the finish marker
            return ProgressStages.StagesPerMode[mode].Length - 2;

        }

        /// <summary>
        /// This method returns the last index of mode
        /// </summary>
        public static int FinishedIndex(DefragmenterMode mode)
        {
            // Number of markers - 1
            return ProgressStages.StagesPerMode[mode].Length - 1;
        }
    }
}
