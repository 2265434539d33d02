// The small controls and services the views' XAML and code use and no first-commit file declares
// (written from their XAML and callers); the web-browser host handler is a plain stand-in for the Windows COM hook.
using System.Windows;
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>A region whose content the window sets (IHasContent).</summary>
    public class ContentRegion : ContentControl, IHasContent { }

    /// <summary>A button showing an icon (set by its style).</summary>
    public class IconButton : Button { }

    /// <summary>The "PRO" badge beside features of the paid version.</summary>
    public class BadgeControl : Control { }

    /// <summary>A text whose link part is animated (its style draws it).</summary>
    public class TextWithAnimatedLink : TextBlock { }

    /// <summary>The popup's boot-time clock (Xaml/ClockControl.xaml).</summary>
    public partial class ClockControl : UserControl { public ClockControl() { InitializeComponent(); } }

    /// <summary>The popup's junk-and-issues preview (Xaml/IssuesPreviewControl.xaml).</summary>
    public partial class IssuesPreviewControl : UserControl { public IssuesPreviewControl() { InitializeComponent(); } }

    /// <summary>The popup's restart counter (Xaml/RestartCounterControl.xaml).</summary>
    public partial class RestartCounterControl : UserControl { public RestartCounterControl() { InitializeComponent(); } }

    /// <summary>Stand-in for the COM IDocHostUIHandler hook on the ads browser (Windows only): it keeps the settings and hooks nothing.</summary>
    public class WebBrowserHostUIHandler
    {
        public WebBrowserHostUIHandler(WebBrowser browser) { Browser = browser; }

        public WebBrowser Browser { get; private set; }

        public bool IsWebBrowserContextMenuEnabled { get; set; }

        public void Detach() { Browser = null; }
    }
}

// Namespaces the files import; their types were never part of the first commit.
namespace Dalrotia.Optimizer.Infrastructure.Common.Exceptions { }
namespace Dalrotia.Optimizer.Infrastructure.Common.Log { }
namespace Dalrotia.Optimizer.UI.Windows { }
namespace Dalrotia.Optimizer.UI.ViewModels.Pages { }
namespace Dalrotia.Optimizer.UI.ViewModels.Pages.OneClickFix { }
namespace Dalrotia.Optimizer.UI.ViewModels.Settings { }
namespace Dalrotia.Optimizer.UI.Views.Pages.BootOptimizer { }
namespace Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel { }
