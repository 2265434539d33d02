/*
 * Wraps the default MSHTML document host UI handler and delegates every IDocHostUIHandler call to
 * it, changing behavior in two places: context menus can be suppressed, and the DPI-aware host
 * flag can be added. Callers may set ContextMenuEnabled and DpiAware at any time. Each call reads
 * the current value, so a change takes effect on the next menu or host-info request.
 */
using System;
using Mshtml.Interop;

namespace Dalrotia.OE.UiCore
{
    public class DocHostUIHandler : IDocHostUIHandler
    {
        private readonly IDocHostUIHandler defaultDocHostUiHandler;

        public DocHostUIHandler(IDocHostUIHandler defaultDocHostUiHandler)
        {
            this.defaultDocHostUiHandler = defaultDocHostUiHandler;
            // Context menus start enabled, so a new wrapper behaves like the default handler until
            // a caller turns them off.
            ContextMenuEnabled = true;
        }

        public bool ContextMenuEnabled { get; set; }

        /// <summary>
        /// DpiAware defaults to false, which leaves the host info flags exactly as the default
        /// handler sets them.
        /// </summary>
        public bool DpiAware { get; set; }

        #region IDocHostUIHandler Members

        public int ShowContextMenu(int id, ref POINT pt, IntPtr cmdtReserved, IntPtr dispReserved)
        {
            // Returning S_OK tells MSHTML that the host has handled the menu, so no menu appears,
            // and the default handler is not called at all in that case.
            if (!ContextMenuEnabled)
            {
                return NativeConstants.S_OK;
            }

            return defaultDocHostUiHandler.ShowContextMenu(id, ref pt, cmdtReserved, dispReserved);
        }

        public int GetHostInfo(ref DOCHOSTUIINFO info)
        {
            // The default handler fills info first and the DPI flag is then OR-ed in, so its other
            // flags are kept. Its return code is passed back unchanged, even when the flag is
            // added.
            var retval = defaultDocHostUiHandler.GetHostInfo(ref info);
            if (DpiAware)
            {
                info.Flags |= NativeConstants.DOCHOSTUIFLAG_DPI_AWARE;
            }
            
            return retval;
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

        #endregion
    }
}
