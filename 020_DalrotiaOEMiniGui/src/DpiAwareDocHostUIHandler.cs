/*
 * Wraps an existing MSHTML document host UI handler and passes every call straight to it, with one
 * change: host info gets an extra flag bit. GetHostInfo lets the wrapped handler fill the
 * structure first and then adds the bit. The wrapper keeps no other state, and every other member
 * returns the wrapped handler's result and out values unchanged.
 */
using System;
using Mshtml.Interop;

namespace Dalrotia.OE.MiniGui
{
    public class DpiAwareDocHostUIHandler : IDocHostUIHandler
    {
        /// <summary>
        /// A single bit that is ORed into the host info flags, so any other bits already set stay
        /// as they are.
        /// </summary>
        private const int DocHostUiFlagDpiAware = 0x40000000;

        /// <summary>
        /// The handler that every member delegates to. It must be non-null, because each call
        /// dereferences it without checking.
        /// </summary>
        private readonly IDocHostUIHandler defaultDocHostUiHandler;

        public DpiAwareDocHostUIHandler(IDocHostUIHandler defaultDocHostUiHandler)
        {
            this.defaultDocHostUiHandler = defaultDocHostUiHandler;
        }

        public int ShowContextMenu(int id, ref POINT pt, IntPtr cmdtReserved, IntPtr dispReserved)
        {
            return defaultDocHostUiHandler.ShowContextMenu(id, ref pt, cmdtReserved, dispReserved);
        }

        public int GetHostInfo(ref DOCHOSTUIINFO info)
        {
            // The wrapped handler fills the info first so it cannot overwrite the added bit. For
            // example, if it sets Flags to 0x4, the result is 0x40000004.
            var result = defaultDocHostUiHandler.GetHostInfo(ref info);
            info.Flags |= DocHostUiFlagDpiAware;
            // The wrapped handler's return code is passed back as is, even though the bit is added
            // whether or not that call succeeded.
            return result;
        }
        public int ShowUI(int id, IntPtr activeObject, IntPtr commandTarget, IntPtr frame, IntPtr doc)
        {
            return defaultDocHostUiHandler.ShowUI(id, activeObject, commandTarget, frame, doc);
        }

        public int HideUI()
        {
            return defaultDocHostUiHandler.HideUI();
        }

        public int UpdateUI()
        {
            return defaultDocHostUiHandler.UpdateUI();
        }

        public int EnableModeless(bool enable)
        {
            return defaultDocHostUiHandler.EnableModeless(enable);
        }

        public int OnDocWindowActivate(bool activate)
        {
            return defaultDocHostUiHandler.OnDocWindowActivate(activate);
        }

        public int OnFrameWindowActivate(bool activate)
        {
            return defaultDocHostUiHandler.OnFrameWindowActivate(activate);
        }

        public int ResizeBorder(ref COMRECT rect, IntPtr doc, bool frameWindow)
        {
            return defaultDocHostUiHandler.ResizeBorder(ref rect, doc, frameWindow);
        }

        public int TranslateAccelerator(ref MSG msg, ref Guid group, int cmdId)
        {
            return defaultDocHostUiHandler.TranslateAccelerator(ref msg, ref group, cmdId);
        }

        public int GetOptionKeyPath(string[] key, int dw)
        {
            return defaultDocHostUiHandler.GetOptionKeyPath(key, dw);
        }

        /// <summary>
        /// The out value comes only from the wrapped handler, so the wrapper never adds its own
        /// drop target.
        /// </summary>
        public int GetDropTarget(IntPtr dropTarget, out IntPtr dropTargetOut)
        {
            return defaultDocHostUiHandler.GetDropTarget(dropTarget, out dropTargetOut);
        }

        public int GetExternal(out object dispatch)
        {
            return defaultDocHostUiHandler.GetExternal(out dispatch);
        }

        public int TranslateUrl(int translate, string urlIn, out string urlOut)
        {
            // The URL is translated entirely by the wrapped handler, and urlOut is whatever it
            // assigns.
            return defaultDocHostUiHandler.TranslateUrl(translate, urlIn, out urlOut);
        }

        public int FilterDataObject(IntPtr dataObject, out IntPtr dataObjectRet)
        {
            return defaultDocHostUiHandler.FilterDataObject(dataObject, out dataObjectRet);
        }
    }
}
