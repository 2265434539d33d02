/*
 * Handles URIs, optionally for a target window, and tests a URI with IsDalrotiaProtocol.
 */
using System;
using Dalrotia.OE.WinCore.Interface.GUIHelpers;

namespace Dalrotia.OE.MiniGui
{
    public interface IUriHandler
    {
        void Handle(Uri uri);
        void Handle(Uri uri, IWpfWindow targetWindow);
        bool IsDalrotiaProtocol(Uri uri);
    }
}
