/*
 * Contract for opening a URI with the browser at a given path.
 */
using System;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
    public interface IBrowserStarter
    {
        void Start(string browserPath, Uri uriToOpen);
    }
}
