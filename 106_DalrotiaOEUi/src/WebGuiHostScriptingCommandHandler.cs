// The web UI's scripting object (the first commit lacks it), created by LazyWebguiHost and used by
// WebGuiHost: the message-broker calls of the UI core's handler, plus the UI's loading notice and the folder browser.
using System;
using System.Runtime.InteropServices;
using Dalrotia.Acp;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using ServiceStack.Text;

namespace Dalrotia.OE.Ui
{
    public interface IWebGuiHostScriptingCommandHandler : IScriptingCommandHandlerWithMessageBroker
    {
        /// <summary>The page started loading the UI (the window shows its wait state until UiLoaded).</summary>
        event EventHandler UiLoading;
    }

    [ComVisible(true)]
    public class WebGuiHostScriptingCommandHandler : ScriptingCommandHandlerWithMessageBroker, IWebGuiHostScriptingCommandHandler
    {
        private readonly IDirectoryView directoryView;
        private readonly IAppEventsSender appEventsSender;

        public WebGuiHostScriptingCommandHandler(IUriHandler uriHandler, IAcpMessageBroker acpMessageBroker, IRegistryAccess registryAccess,
            IDirectoryView directoryView, ISynchronizedAcpRequester synchronizedAcpRequester, IAppEventsSender appEventsSender)
            : base(uriHandler, acpMessageBroker, registryAccess)
        {
            this.directoryView = directoryView;
            this.appEventsSender = appEventsSender;
        }

        public event EventHandler UiLoading;

        public void OnGuiLoadStarted()
        {
            UiLoading?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The subfolders of a folder, as JSON for the page.</summary>
        public string GetSubFolders(string path)
        {
            return JsonSerializer.SerializeToString(directoryView.GetSubFolders(path));
        }

        /// <summary>The computer's drives, as JSON for the page.</summary>
        public string GetThisComputer()
        {
            return JsonSerializer.SerializeToString(directoryView.GetThisComputer());
        }
    }
}
