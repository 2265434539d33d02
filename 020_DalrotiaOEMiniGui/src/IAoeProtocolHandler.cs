/*
 * Handles a URI, optionally with a WPF window as its target.
 */
using System;
using Dalrotia.OE.WinCore.Interface.GUIHelpers;

namespace Dalrotia.OE.MiniGui
{
    public interface IAoeProtocolHandler
    {
        void Handle(Uri uri);

        void Handle(Uri uri, IWpfWindow targetWindow);
    }
}
