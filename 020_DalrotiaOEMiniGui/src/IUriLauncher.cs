/*
 * Opens a URI either as a secure web page or as a local one.
 */
using System;

namespace Dalrotia.OE.MiniGui
{
    public interface IUriLauncher
    {
        void OpenSecureWebPage(Uri uriToOpen);
        void OpenLocalWebPage(Uri uriToOpen);
    }
}
