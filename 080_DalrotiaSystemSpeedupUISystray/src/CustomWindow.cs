// The tray's hidden message window, written from TrayIconContext's calls (112's CustomWindow is a WPF styled
// window, not this one): Windows ending the session (WM_ENDSESSION) or a WM_CLOSE sent to it raises ExitMessage.
using System;
using System.Windows.Forms;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    public sealed class CustomWindow : NativeWindow, IDisposable
    {
        private const int WM_CLOSE = 0x0010;
        private const int WM_ENDSESSION = 0x0016;

        public event EventHandler ExitMessage;

        public CustomWindow(string className, string windowName) => CreateHandle(new CreateParams { Caption = windowName });

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_CLOSE || (m.Msg == WM_ENDSESSION && m.WParam != IntPtr.Zero))
            {
                ExitMessage?.Invoke(this, EventArgs.Empty);
                return;
            }
            base.WndProc(ref m);
        }

        public void Dispose() => DestroyHandle();
    }
}
