// The host's hidden message window (missing from the first commit), written from HostServiceContext's calls.
using System;
using System.Windows.Forms;

namespace Dalrotia.Optimizer.Service
{
    /// <summary>
    /// A hidden top-level window found by its caption: a WM_CLOSE sent to it raises ExitMessage. A never-shown form,
    /// since Mono's window driver destroys only windows that belong to a control.
    /// </summary>
    public sealed class CustomWindow : Form
    {
        private const int WM_CLOSE = 0x0010;

        public event EventHandler ExitMessage;

        public IntPtr WindowHandle => Handle;

        public CustomWindow(string className, string windowName)
        {
            Text = windowName;
            ShowInTaskbar = false;
            CreateHandle();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_CLOSE)
            {
                ExitMessage?.Invoke(this, EventArgs.Empty);
                return;
            }
            base.WndProc(ref m);
        }
    }
}
