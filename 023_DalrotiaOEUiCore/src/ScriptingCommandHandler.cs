// The UI core's scripting object (the first commit lacks it; MiniGui's older copy takes a WPF
// window). Page scripts call it through window.external; its subclasses add the message broker, communicator and
// deploy-state calls.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.UiCore
{
    [ComVisible(true)]
    public class ScriptingCommandHandler : IScriptingCommandHandler
    {
        protected static readonly System.Lazy<ILogger> Logger = new System.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IUriHandler uriHandler;
        private readonly IRegistryAccess registryAccess;
        private ILauncherWindow window;

        public ScriptingCommandHandler(IUriHandler uriHandler)
            : this(uriHandler, null)
        {
        }

        public ScriptingCommandHandler(IUriHandler uriHandler, IRegistryAccess registryAccess)
        {
            this.uriHandler = uriHandler;
            this.registryAccess = registryAccess;
        }

        /// <summary>Binds the handler to the window whose page calls it; the page's GUI-opened callback runs on each activation.</summary>
        public void Initalize(ILauncherWindow window)
        {
            this.window = window;
            window.Activated += (sender, e) => GuiOpened(sender, e);
        }

        /// <summary>A page's aoe:// call (or link) goes to the URI handler for this window; a call that can't be read is dropped.</summary>
        public void Execute(string command)
        {
            Catch.All(() => uriHandler.Handle(new Uri(command), window));
        }

        public bool SendMixpanelEvent(string eventName, string propertyJson)
        {
            try
            {
                var properties = string.IsNullOrEmpty(propertyJson) ? null : JsonSerializer.DeserializeFromString<Dictionary<string, object>>(propertyJson);
                OeMixpanelEventTracker.Instance.TrackEventAsync(eventName, properties);
                return true;
            }
            catch (Exception e)
            {
                Logger.Value.Warn("Mixpanel event {0} from the page was not sent: {1}", eventName, e.Message);
                return false;
            }
        }

        /// <summary>The major version of the installed Internet Explorer (svcVersion, else Version); 0 when there is none.</summary>
        public int GetVersionOfIeRenderingEngine()
        {
            const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer";
            string version = null;
            Catch.All(() => version = registryAccess?.GetValue(key, "svcVersion") ?? registryAccess?.GetValue(key, "Version"));
            return Version.TryParse(version, out var parsed) ? parsed.Major : 0;
        }

        public virtual void Log(string logLevel, string message)
        {
            LogMessage(logLevel, message);
        }

        /// <summary>A page's log line, at its level (debug, info, warn, error; others as info).</summary>
        protected void LogMessage(string logLevel, string message)
        {
            switch ((logLevel ?? string.Empty).ToLowerInvariant())
            {
                case "debug": Logger.Value.Debug("{0}", message); break;
                case "warn": Logger.Value.Warn("{0}", message); break;
                case "error": Logger.Value.Error("{0}", message); break;
                default: Logger.Value.Info("{0}", message); break;
            }
        }

        internal virtual void GuiOpened(object sender, EventArgs e)
        {
        }
    }
}
