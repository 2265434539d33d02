/*
 * Defines the messages for the boot optimizer: requests to start, delay, optimize, delete and read
 * history, plus display items and progress and finish notifications. Every type here derives from
 * Message directly rather than from DefaultArgs. The event-style types use public fields, while
 * the request types use properties.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootOptimizerUserArgs : Message
    {
        public int SessionId;
    }

    [Serializable]
    public class BootOptimizerStartDelayArgs : Message
    {
        public int SessionId;
        public bool Async;
    }

    [Serializable]
    public class BootOptimizerOptimizeArgs : Message
    {
        public bool CreateRestorePoint { get; set; }

        public string RestorePointName { get; set; }

        /// <summary>
        /// Items maps a string to an int, unlike BootApplyOptimizeArgs, which uses typed item ids
        /// and states.
        /// </summary>
        public Dictionary<string, int> Items { get; set; }

        /// <summary>
        /// The mode is sent as a plain int here, not as the BootOptimizeMode enum used by
        /// BootApplyOptimizeArgs.
        /// </summary>
        public int BootOptimizerMode { get; set; }
    }

    [Serializable]
    public class BootOptimizerDeleteArgs : Message
    {
        public List<int> Ids { get; set; }
    }

    /// <summary>
    /// BootOptimizerDisplayItem is itself a Message, so every display row also carries the Method,
    /// Interface, Token and GenericType fields.
    /// </summary>
    [Serializable]
    public class BootOptimizerDisplayItem : Message
    {
        public int Id { get; set; }
        public int Group { get; set; }
        public String Title { get; set; }
        public String Publisher { get; set; }
        public StartupState CurrentState { get; set; }
        public StartupState NewState { get; set; }
        public StartupState Advice { get; set; }
        public Byte[] AppBitmapData { get; set; }
        public String Location { get; set; }
        public Boolean IsNew { get; set; }
        public String Item { get; set; }
        public Boolean IsImportant { get; set; }
        public Boolean IsValid { get; set; }
    }

    [Serializable]
    public class BootOptimizerDisplayNewItemArgs : Message
    {
        public List<BootOptimizerDisplayItem> Items { get; set; }
    }

    [Serializable]
    public class BootOptimizerGetHistoryArgs : Message
    {
        public int NumOfLastItems { get; set; }
    }

    [Serializable]
    public class BootOptimizerProgressEventArgs : Message
    {
        public BootOptimizationStage Stage;
        public float Progress;
    }

    [Serializable]
    public class BootOptimizerFinishedEventArgs : Message
    {
        public bool Cancelled;
        public bool StartupItemsOptimized;
    }
}
