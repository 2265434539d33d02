// 025's defragmenter mode map, moved out of DefragApi.cs as it stood there; left out of every build: the host builds 030's own (030 src/Services/Utilities/DefragScripts.cs).
using System;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    /// <summary>
    /// Maps the host's defragmenter modes onto script files that the native engine runs with "-r".
    /// </summary>
    public static class DefragScripts
    {
        public enum ScriptNames
        {
            AnalyzeDisk,
            DefragDisk,
            SystemDisk,
            DataDisk,
            FlashDisk,
            BootDisk
        }

        /// <summary>
        /// Several modes share one script: TrimOnly and All both give FlashDisk, and
        /// AnalyzeAndDefrag gives BootDisk. Any mode not listed here throws.
        /// </summary>
        public static ScriptNames FromDefragmenterMode(Common.Library.Defragmenter.DefragmenterMode mode)
        {
            switch (mode)
            {
                case Common.Library.Defragmenter.DefragmenterMode.AnalyzeOnly:
                    return ScriptNames.AnalyzeDisk;
                case Common.Library.Defragmenter.DefragmenterMode.DefragOnly:
                    return ScriptNames.DefragDisk;
                case Common.Library.Defragmenter.DefragmenterMode.AnalyzeAndDefrag:
                    return ScriptNames.BootDisk;
                case Common.Library.Defragmenter.DefragmenterMode.TrimOnly:
                    return ScriptNames.FlashDisk;
                case Common.Library.Defragmenter.DefragmenterMode.Optimization:
                    return ScriptNames.SystemDisk;
                case Common.Library.Defragmenter.DefragmenterMode.AllFilesAllDirs:
                    return ScriptNames.DataDisk;
                case Common.Library.Defragmenter.DefragmenterMode.All:
                    return ScriptNames.FlashDisk;
            }
            throw new Exception("Unknown or invalid DefragmenterMode:" + mode);
        }

        public static string GetSriptName(Common.Library.Defragmenter.DefragmenterMode mode)
        {
             return GetSriptName(DefragScripts.FromDefragmenterMode(mode));
        }

        public static string GetSriptName(DefragScripts.ScriptNames name)
        {
            // The enum member name becomes the file name, so renaming a member renames the script
            // it loads. For example, DataDisk gives "DataDisk.sdf".
            return name + ".sdf";
        }
    }
}
