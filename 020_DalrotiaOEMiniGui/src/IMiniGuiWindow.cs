/*
 * A WPF window that also exposes a services status and a URI handler.
 */
using Dalrotia.OE.WinCore.Interface.GUIHelpers;

namespace Dalrotia.OE.MiniGui
{
    public interface IMiniGuiWindow : IWpfWindow
    {
        ServicesStatus ServicesStatus { get; }
        IUriHandler UriHandler { get; }
    }
}
