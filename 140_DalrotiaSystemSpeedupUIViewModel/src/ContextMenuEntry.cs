/*
 * Holds the display text, command, separator flag and tooltip for one context-menu item.
 */
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class ContextMenuEntry
    {
        public string Header { get; set; }
        public ICommand Command { get; set; }
        public bool IsSeparator { get; set; }
        public string Tooltip { get; set; }
    }
}
