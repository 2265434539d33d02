/*
 * Maps defragmenter modes to script names, and script names to script file names made of the enum
 * name plus ".sdf".
 */
using System;
using Dalrotia.Optimizer.Core.Common.Library.Defragmenter;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    public static class DefragScripts
    {
        /// <summary>
        /// Member names are used as they stand in script file names, so renaming one changes the
        /// file requested.
        /// </summary>
        public enum ScriptNames
        {
            AnalyzeDisk, DefragDisk, SystemDisk, DataDisk, FlashDisk, BootDisk
        }

        /// <summary>
        /// FlashRecovery and HalfAnalyze both map to FlashDisk; any mode not listed throws.
        /// </summary>
        public static ScriptNames FromDefragmenterMode(DefragmenterMode mode)
        {
            switch (mode)
            {
                case DefragmenterMode.Analyze:
                    return ScriptNames.AnalyzeDisk;
                case DefragmenterMode.Defrag:
                    return ScriptNames.DefragDisk;
                case DefragmenterMode.BootTime:
                    return ScriptNames.BootDisk;
                case DefragmenterMode.FlashRecovery:
                    return ScriptNames.FlashDisk;
                case DefragmenterMode.SmartDisk:
                    return ScriptNames.SystemDisk;
                case DefragmenterMode.SmartData:
                    return ScriptNames.DataDisk;
                case DefragmenterMode.HalfAnalyze:
                    return ScriptNames.FlashDisk;
                default:
                    throw new Exception("Unknown or invalid DefragmenterMode:" + mode);
            }
        }

        /// <summary>
        /// Two steps: DefragmenterMode.SmartData gives ScriptNames.DataDisk, then "DataDisk.sdf".
        /// </summary>
        public static string GetSriptName(DefragmenterMode mode)
        {
            return GetSriptName(FromDefragmenterMode(mode));
        }

        public static string GetSriptName(ScriptNames name)
        {
            return name.ToString() + ".sdf";
        }
    }
}
