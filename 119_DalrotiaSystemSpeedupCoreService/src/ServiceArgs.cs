/*
 * Serializable messages for startup guard and boot optimizer requests, plus the event data for
 * scanner start and finish. StartupGuardItem describes one startup entry. It can be written to one
 * tab-separated line and read back from it, but the line holds only Name and Path.
 * StartupGuardItemArgs carries a list of such items.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using System;
    using System.Collections.Generic;
    using Infrastructure.Communication.Interface;

    #endregion

    [Serializable]
    public class StartupGuardItem : Message
    {
        public object State { get; set; }
        public object OldState { get; set; }

        public string Name { get; set; }
        public string Type { get; set; }
        public string Location { get; set; }

        // used by the host's boot watch (095), declared nowhere: the entry's target and its line in the watch list (name, tab, path)
        public string Path { get; set; }

        /// <summary>
        /// Writes Name, a tab, then Path; a null Path leaves a trailing tab, e.g. "svc\t".
        /// </summary>
        public override string ToString() => Name + "\t" + Path;

        /// <summary>
        /// Splits on tabs. Null input becomes an empty string, giving Name "" and Path null, and a
        /// line with no tab keeps Path null. Fields after the second are ignored, and State,
        /// OldState, Type and Location stay null. A line "svc\t" written for a null Path reads back
        /// with Path as an empty string.
        /// </summary>
        public static StartupGuardItem FromString(string line)
        {
            var parts = (line ?? string.Empty).Split('\t');
            return new StartupGuardItem { Name = parts[0], Path = parts.Length > 1 ? parts[1] : null };
        }
    }

    [Serializable]
    public class StartupGuardItemArgs : Message
    {
        /// <summary>
        /// Starts with an empty list, so Items is not null on a newly built message.
        /// </summary>
        public StartupGuardItemArgs()
        {
            Items = new List<StartupGuardItem>();
        }

        public List<StartupGuardItem> Items { get; set; }
    }

    [Serializable]
    public class StartupGuardRememberCurrentStateArgs : Message
    {
        public int SessionId;
        public bool UpdateChangesOnly;
    }

    [Serializable]
    public class StartupGuardGetChangesArgs : Message
    {
        public int SessionId;
    }

    [Serializable]
    public class BootOptimizerStartAnalyzeArgs : Message
    {
        public int SessionId;
    }

    [Serializable]
    public class BootOptimizerMigrateArgs : Message
    {
        public int SessionId;
    }

    public class ScannerScanEventArgs : EventArgs
    {
        public string ScannerName { get; set; }
    }
}
