// The small controls the views' XAML names and no first-commit file declares (their styles draw them).
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>The back button at the top of a page.</summary>
    public class BackButtonControl : Button { }

    /// <summary>The "PRO" badge beside paid features; its command opens the upgrade page.</summary>
    public class BadgeControl : Button { }

    /// <summary>A button showing an icon.</summary>
    public class IconButton : Button { }
}

namespace Dalrotia.SystemSpeedup.UI.Views.Pages
{
    /// <summary>
    /// SystemSpeedup's copy of the Optimizer's ContainerUnregisteredException (039, global namespace), which this
    /// assembly can't reference: 039 brings Optimizer.Common.Tools, whose Log types clash with 117's copies.
    /// </summary>
    public class ContainerUnregisteredException<TTo> : System.Exception
    {
        public ContainerUnregisteredException(string unregisteredKey)
            : base(string.Join(" ", "Unknown Registration Key:", unregisteredKey, "\nfor type:", typeof(TTo).FullName)) { }
    }
}
