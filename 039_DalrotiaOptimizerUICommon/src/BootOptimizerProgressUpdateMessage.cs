/*
 * Three messages drive the boot optimizer's progress display. The first opens it with title,
 * description, optimize mode, display mode, cancel options and items. The second sets a progress
 * value, optionally smoothed. The third changes description, waiting animation and progress
 * together.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.UI.Common
{
    public class BootOptimizerProgressShowMessage
    {
        public string Title { get; set; }
        public string Description { get; set; }

        public Core.Services.Interface.BootOptimizeMode OptimizeMode { get; set; }

        /// <summary>
        /// Nullable, so a sender can leave the starting progress unset.
        /// </summary>
        public float? Progress { get; set; }
        public BootOptimizerProgressShowMessageMode Mode { get; set; }

        public bool ShowCancel { get; set; }
        public bool CanBeCancelled { get; set; }
        public List<Core.Services.Interface.BootApplyOptimizeItem> Items { get; set; }
    }

    public class BootOptimizerProgressUpdateMessage
    {
        public float Progress { get; set; }
        public bool Smooth { get; set; }
    }


    public class BootOptimizerProgressUpdateExMessage
    {
        public string Description { get; set; }
        public bool WaitingAnimation { get; set; }


        public float Progress { get; set; }
    }
}
