// Replacement for the WPF Shell Integration Library (Microsoft.Windows.Shell): its WindowChrome is the one
// .NET 4.5 took into PresentationFramework (System.Windows.Shell), which does the work.
namespace Microsoft.Windows.Shell
{
    /// <summary>The window's own-drawn chrome: caption height, corner radius and resize border.</summary>
    public class WindowChrome : System.Windows.Shell.WindowChrome { }
}
