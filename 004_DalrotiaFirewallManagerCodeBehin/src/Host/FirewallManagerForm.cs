using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Dalrotia.FirewallManager.Core.DataTypes.Interfaces;

namespace Dalrotia.FirewallManager.CodeBehind.Host
{
    /// <summary>
    /// The Firewall Manager window: a borderless form whose browser shows the HTML UI from
    /// UI\index.html beside the program, with the JavascriptFacade as window.external.
    /// </summary>
    public class FirewallManagerForm : Form, IMainApplication, IBrowserControl
    {
        private readonly WebBrowser _browser = new WebBrowser { Dock = DockStyle.Fill, IsWebBrowserContextMenuEnabled = false };

        public FirewallManagerForm()
        {
            Text = "Firewall Manager";
            FormBorderStyle = FormBorderStyle.None;
            Width = 1100;
            Height = 700;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(_browser);
            _browser.ObjectForScripting = new JavascriptFacade(this, this);
            _browser.Navigate(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UI", "index.html"));
        }

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FirewallManagerForm());
        }

        public void InvokeIfNecessary(MethodInvoker action)
        {
            if (InvokeRequired) Invoke(action);
            else action();
        }

        public object ExecuteScript(string functionName, params object[] args) =>
            _browser.Document?.InvokeScript(functionName, args);

        /// <summary>The callback is a script function handed over by the page; it is called with the arguments.</summary>
        public object ExecuteCallback(object callback, object[] args)
        {
            var callArgs = new object[args.Length + 1];
            args.CopyTo(callArgs, 1);
            return callback.GetType().InvokeMember("call", BindingFlags.InvokeMethod, null, callback, callArgs);
        }

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>Lets the page's header drag the borderless window.</summary>
        public void MoveMe()
        {
            ReleaseCapture();
            SendMessage(Handle, 0xA1 /* WM_NCLBUTTONDOWN */, (IntPtr)2 /* HTCAPTION */, IntPtr.Zero);
        }

        public void CloseMe() => Close();

        public void MinimizeMe() => WindowState = FormWindowState.Minimized;
    }
}
