/*
 * Starts the WPF application on an STA thread; an exception escaping initialization or the run
 * loop is logged as fatal with its stack trace, and then Main returns.
 */
namespace Dalrotia.Optimizer.UI.Popup
{
    using System;
    using Dalrotia.Optimizer.Common.Tools;

    public class EntryPoint
    {
        [STAThread]
        public static void Main()
        {
            try
            {
                App app = new App();
                app.InitializeComponent();
                app.Run();
            }
            catch (Exception e)
            {
                Log.Fatal(LogModule.UI, "Application initialization exception: " + e.Message + "\n" + e.StackTrace);
            }
        }
    }
}
