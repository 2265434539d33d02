// The overlay's start (the first commit has an empty App and no App.xaml): the application runs the
// help overlay's main window, whose constructor finds the main UI window and draws the help markers over it.
using System;

namespace Overlay
{
    public static class Program
    {
        [STAThread]
        public static void Main() => new App().Run(new Dalrotia.Optimizer.UI.HelpOverlay.MainWindow());
    }
}
