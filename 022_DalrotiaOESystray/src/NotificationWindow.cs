/*
 * Creates an invisible, zero-size popup window of the Button class under a fixed caption, by which
 * a window search can find it and post it messages. WndProc turns the two message numbers below
 * into the ShowMiniGui and ShowAfterInstallPage events. It then passes every message, handled or
 * not, on to the base procedure.
 */
using System.Security.Permissions;
using System.Windows.Forms;
using System;
using System.Diagnostics.CodeAnalysis;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.Systray
{
    public sealed class NotificationWindow : NativeWindow
    {
        private const int WS_POPUP = unchecked((int)0x80000000); // WS_POPUP
        /// <summary>
        /// WM_USER is 0x0400, so these values are WM_USER + 1 and WM_USER + 3.
        /// </summary>
        public const int WM_ShowMiniGui = 0x0401;
        public const int WM_ShowAfterInstallPage = 0x403;

        #region Events

        public event EventHandler ShowMiniGui;
        public event EventHandler ShowAfterInstallPage;

        #endregion

        #region Event Firing

        private void FireShowMiniGui()
        {
            ShowMiniGui.SafeInvoke(this, EventArgs.Empty);
        }

        private void FireShowAfterInstallPage()
        {
            ShowAfterInstallPage.SafeInvoke(this, EventArgs.Empty);
        }

        #endregion

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        public NotificationWindow()
        {
            var createParam = new CreateParams
            {
                Caption = "94216C27-3F23-4BD2-962C-CD9ACA8C7E9B",
                ClassName = "Button",
                X = 0,
                Y = 0,
                Height = 0,
                Width = 0,
                Parent = IntPtr.Zero,
                Style = WS_POPUP
            };

            // The handle exists once the constructor returns, so a message can arrive before any
            // handler is attached; an event raised then reaches no subscriber.
            CreateHandle(createParam);
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_ShowMiniGui:
                    FireShowMiniGui();
                    break;
                case WM_ShowAfterInstallPage:
                    FireShowAfterInstallPage();
                    break;
            }
            base.WndProc(ref m);
        }
    }
}
