/*
 * Carries a popup request: which dialog type, whether it closes automatically, or a release
 * signal.
 */
namespace Dalrotia.Optimizer.UI.Popup
{
    using System;
    using Dalrotia.Optimizer.UI.Common;

    public class ShowPopupEventArgs : EventArgs
    {
        public PopupDialogType PopupType { get; set; }

        public bool AutoClose { get; set; }

        public bool Release { get; set; }
    }
}
