/*
 * Holds one footer button's command, caption, visibility and width; its properties raise no change
 * notification.
 */
using System.Windows;
using System.Windows.Input;

namespace Dalrotia.OE.MiniGui
{
    public class FooterButtonViewModel
    {
        public ICommand Command { get; set; }
        public string Label { get; set; }
        public Visibility Visibility { get; set; }
        public double Width { get; set; }
    }
}
