/*
 * Event arguments with no data, signalling that a dialog should be shown.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Helper.Dialog
{
    public class ShowDialogRequestedEventArgs : EventArgs
    {
    }
}
