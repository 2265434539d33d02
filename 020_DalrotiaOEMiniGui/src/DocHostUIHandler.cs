/*
 * Wraps the browser control's default UI handler and forwards every call to it, changing only two
 * behaviours. ShowContextMenu can suppress the right-click menu, and GetHostInfo can add the
 * DPI-aware flag to the host info that the default handler fills in. Both switches are properties
 * set by the caller before the browser asks for them. The context menu starts enabled and DPI
 * awareness starts off.
 */
using System;
using Mshtml.Interop;

namespace Dalrotia.OE.MiniGui
{
    public class DocHostUIHandler : IDocHostUIHandler
    {
        /// <summary>
        /// Receives every call not changed here, and its return codes pass back unchanged.
        /// </summary>
        private readonly IDocHostUIHandler defaultDocHostUiHandler;

        public DocHostUIHandler(IDocHostUIHandler defaultDocHostUiHandler)
        {
            this.defaultDocHostUiHandler = defaultDocHostUiHandler;
            ContextMenuEnabled = true;
        }

        public bool ContextMenuEnabled { get; set; }

        public bool DpiAware { get; set; }
        
        public int ShowContextMenu(int id, ref POINT pt, IntPtr cmdtReserved, IntPtr dispReserved)
        {
            // Returning 0 (S_OK) tells MSHTML the host has handled the menu, so MSHTML shows none
            // of its own and the default handler is never called.
            if (!ContextMenuEnabled)
            {
                return 0;
            }

            // The default handler gets a copy of the point, so anything it writes to the point is
            // not passed back to the caller's pt.
            POINT point = pt;
            return defaultDocHostUiHandler.ShowContextMenu(id, ref point, cmdtReserved, dispReserved);
        }

        public int GetHostInfo(ref DOCHOSTUIINFO info)
        {
            // The default handler fills info first so its flags are kept; the DPI flag is then
            // ORed in, leaving the other bits as they were.
            int return_value = defaultDocHostUiHandler.GetHostInfo(ref info);

            if (DpiAware)
            {
                info.Flags |= DOCHOSTUIFLAG.DPI_AWARE;
            }

            return return_value;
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
            return defaultDocHostUiHandler.TranslateUrl(translate, urlIn, out urlOut);
        }

        public int FilterDataObject(IntPtr dataObject, out IntPtr dataObjectRet)
        {
            return defaultDocHostUiHandler.FilterDataObject(dataObject, out dataObjectRet);
        }
    }
}
