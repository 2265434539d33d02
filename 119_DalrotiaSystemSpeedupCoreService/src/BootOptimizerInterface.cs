/*
 * Message types that carry boot optimizer requests, startup items and progress between caller and
 * service. Every class here derives from Message, so each carries the Method, Interface, Token and
 * GenericType strings beside its own data. Request types hold a session id, item ids, restore
 * point choices or a mode. A display item describes one startup entry with its current, proposed
 * and advised StartupState, and the progress and finished types report a stage with a float
 * progress and the outcome flags.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class BootOptimizerUserArgs : Message
    {
        public int SessionId;
    }

    [System.Serializable]
    public class BootOptimizerStartDelayArgs : Message
    {
        public int SessionId;
        public bool Async;
    }

    [System.Serializable]
    public class BootOptimizerOptimizeArgs : Message
    {
        public bool CreateRestorePoint { get; set; }
        public string RestorePointName { get; set; }

        /// <summary>
        /// Maps each string key to an int. The class gives neither a meaning nor a default to
        /// either side, so Items stays null unless the sender fills it.
        /// </summary>
        public Dictionary<string, int> Items { get; set; }
        public int BootOptimizerMode { get; set; }
    }

    [System.Serializable]
    public class BootOptimizerDeleteArgs : Message
    {
        public List<int> Ids { get; set; }
    }

    [System.Serializable]
    public class BootOptimizerDisplayItem : Message
    {
        public int Id { get; set; }
        public int Group { get; set; }
        public string Title { get; set; }
        public string Publisher { get; set; }
        public StartupState CurrentState { get; set; }
        public StartupState NewState { get; set; }
        public StartupState Advice { get; set; }
        public byte[] AppBitmapData { get; set; }
        public string Location { get; set; }
        public bool IsNew { get; set; }
        public string Item { get; set; }
        public bool IsImportant { get; set; }
        public bool IsValid { get; set; }
    }

    [System.Serializable]
    public class BootOptimizerDisplayNewItemArgs : Message
    {
        public List<BootOptimizerDisplayItem> Items { get; set; }
    }

    [System.Serializable]
    public class BootOptimizerGetHistoryArgs : Message
    {
        public int NumOfLastItems { get; set; }
    }

    [System.Serializable]
    public class BootOptimizerProgressEventArgs : Message
    {
        public BootOptimizationStage Stage;
        public float Progress;
    }

    [System.Serializable]
    public class BootOptimizerFinishedEventArgs : Message
    {
        public bool Cancelled;
        public bool StartupItemsOptimized;
    }
}
