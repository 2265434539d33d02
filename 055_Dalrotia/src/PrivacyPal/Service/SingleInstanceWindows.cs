// The host's single-instance guard and its hidden message window (missing from the first commit), written
// from Program's and AppContext's calls.
using System;
using System.Threading;
using System.Windows.Forms;

namespace Dalrotia.PrivacyPal.Service
{
    /// <summary>IsFirst is false when another process already holds the named mutex.</summary>
    public sealed class SingleInstance : IDisposable
    {
        private readonly Mutex _mutex;
        public readonly bool IsFirst;

        public SingleInstance(string name, bool global)
        {
            _mutex = new Mutex(true, (global ? "Global\\" : "") + name, out IsFirst);
        }

        public void Dispose() => _mutex.Dispose();
    }

    /// <summary>A hidden top-level window found by its caption: a WM_CLOSE sent to it raises ExitMessage.</summary>
    public sealed class CustomWindow : NativeWindow
    {
        private const int WM_CLOSE = 0x0010;

        public event EventHandler ExitMessage;

        public IntPtr WindowHandle => Handle;

        public CustomWindow(string className, string windowName)
        {
            CreateHandle(new CreateParams { Caption = windowName });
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
