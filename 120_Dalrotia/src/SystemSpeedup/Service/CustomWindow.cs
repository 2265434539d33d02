// The host's hidden message window, written from HostServiceContext's calls (112's CustomWindow is a WPF styled window, not this one).
using System;
using System.Windows.Forms;

namespace Dalrotia.SystemSpeedup.Service
{
    /// <summary>A hidden top-level window found by its caption: a WM_CLOSE sent to it raises ExitMessage.</summary>
    public sealed class CustomWindow : NativeWindow, IDisposable
    {
        private const int WM_CLOSE = 0x0010;

        public event EventHandler ExitMessage;

        public IntPtr WindowHandle => Handle;

        public CustomWindow(string className, string windowName) => CreateHandle(new CreateParams { Caption = windowName });

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_CLOSE)
            {
                ExitMessage?.Invoke(this, EventArgs.Empty);
                return;
            }
            base.WndProc(ref m);
        }

        public void Dispose() => DestroyHandle();
    }
}
