/*
 * Window controller that, once the window loads, sets a white background and the title from
 * Resources.WindowTitle, then runs the base handler.
 */
using AppKit;
using Foundation;

namespace Dalrotia.Connect.Installer {
    [Register("WindowController")]
    public class WindowController : NSWindowController {
        public WindowController(System.IntPtr handle) : base(handle) {}

        public override void WindowDidLoad() {
            Window.BackgroundColor = NSColor.White;
            Window.Title = Resources.WindowTitle;
            base.WindowDidLoad();
        }

        private void ReleaseDesignerOutlets() {
        }
    }
}
