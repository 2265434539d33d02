/*
 * Carries one flag that says whether to keep the user's choices when resetting the checked state
 * of all categories.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CleanerItemsResetAllCategoryCheckedArgs : DefaultArgs
    {
        public bool KeepUserChoice { get; set; }
    }
}
