/*
 * Starts the browser at a given path, opening one URI.
 */
using System;

namespace Dalrotia.OE.MiniGui
{
    public interface IBrowserStarter
    {
        void Start(string browserPath, Uri uriToOpen);
    }
}
