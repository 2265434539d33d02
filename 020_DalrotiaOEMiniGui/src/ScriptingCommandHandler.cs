/*
 * Lets COM callers pass a command string, which is parsed as a URI and handed, together with the
 * window given at construction, to the URI handler. The whole call, including the parse, runs
 * inside Catch.All.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface.GUIHelpers;
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.OE.MiniGui
{
    [ComVisible(true)]
    public class ScriptingCommandHandler
    {
        private readonly IWpfWindow wpfWindow;
        private readonly IUriHandler uriHandler;

        public ScriptingCommandHandler(IWpfWindow wpfWindow, IUriHandler uriHandler)
        {
            this.wpfWindow = wpfWindow;
            this.uriHandler = uriHandler;
        }

        public void Execute(string command)
        {
            Dalrotia.OE.WinCore.Catch.All(() => this.uriHandler.Handle(new Uri(command), this.wpfWindow));
        }
    }
}
