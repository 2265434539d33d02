/*
 * A non-activating, non-topmost HTML notification window used for in-product messages, which also
 * presents itself as a launcher window. Just before showing, it reports the display to the
 * impression counter and the event tracker. It routes every link navigation to the URI handler
 * instead of the embedded browser, and it raises IpmClosed with the close reason and message id
 * when the form closes. The explicit ILauncherWindow members forward to the form's own events,
 * geometry and Hide.
 */
using Dalrotia.OE.WinCore.Interface;
using ILauncherReadyInidicator = Dalrotia.OE.WinCore.ILauncherReadyInidicator; // the indicator WinCore's LauncherReadyInidicator implements (121 repeats the interface)
using Dalrotia.OE.WinCore.Utility;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dalrotia.OE.UiCore
{
    public class IpmWindow : HtmlNotificationWindow, IIpmWindow, ILauncherWindow
    {
        private readonly string campaignId;
        private readonly string category;
        private readonly IIpmCounter ipmCounter;

        /// <summary>
        /// Returning true keeps the window from taking focus when shown.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        public event EventHandler<IpmClosedEventArgs> IpmClosed;

        public IpmWindow(string ipmId, string html, string campaignId, string category, IUriHandler uriHandler, IHtmlDocumentReader htmlDocumentReader, ILauncherReadyInidicator launcherReadyInidicator, IScriptingCommandHandler scriptingCommandHandler, ILauncherMainWindow launcherMainWindow, IIpmCounter ipmCounter) 
            : base(html, campaignId, uriHandler, htmlDocumentReader, launcherReadyInidicator, scriptingCommandHandler, launcherMainWindow)
        {
            this.campaignId = campaignId;
            this.category = category;
            this.ipmCounter = ipmCounter;
            TopMost = false;
            // Turns the form's close into the presenter's event. The ipmId is captured here
            // because the window does not store it.
            FormClosed += (sender, args) => IpmClosed?.Invoke(this, new IpmClosedEventArgs(args.CloseReason, ipmId));
        }

        protected override void OnBeforeWindowShown()
        {
            // Counted by campaign id, the same value passed to the base window.
            ipmCounter.CountIpmShown(campaignId);
            OeMixpanelEventTracker.Instance.TrackEventAsync(
                "Launcher IPM Show",
                new Dictionary<string, object> { { "Category", category }, { "Id", campaignId } });
        }

        protected override void Navigating(Uri uri, WebBrowserNavigatingEventArgs e)
        {
            // The blank page load is let through. Every other navigation is handed to the URI
            // handler and cancelled, which keeps the window on its HTML.
            if (e.Url.AbsoluteUri == AboutBlank)
            {
                return;
            }
            UriHandler.Handle(uri, this);
            e.Cancel = true;
        }

        event EventHandler ILauncherWindow.Closed
        {
            add => Closed += value;
            remove => Closed -= value;
        }
        event EventHandler ILauncherWindow.Activated
        {
            add => Activated += value;
            remove => Activated -= value;
        }
        int ILauncherWindow.Top
        {
            get { return Top; }
        }
        int ILauncherWindow.Left
        {
            get { return Left; }
        }
        int ILauncherWindow.Width
        {
            get { return Width; }
        }
        int ILauncherWindow.Height
        {
            get { return Height; }
        }
        void ILauncherWindow.Hide()
        {
            Hide();
        }
    }
}
