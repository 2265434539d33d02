/*
 * Set up with a communicator proxy, then shows a URI in an embedded window identified by windowId.
 */
using System;
using Dalrotia.OE.Communicator.Interface;

namespace Dalrotia.OE.MiniGui
{
    public interface IEmbeddedWebBrowserWindowsManager
    {
        void Initialize(ICommunicatorClientProxy communicatorProxy);
        void Show(Uri uri, IUriHandler uriHandler, string windowId);
    }
}
