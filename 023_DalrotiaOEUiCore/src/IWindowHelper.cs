/*
 * Declares window operations on a form: hiding it from Alt+Tab, sizing it, and placing it centered
 * or beside the notification area.
 */
using Dalrotia.OE.WinCore.Interface;
using System.Windows.Forms;

namespace Dalrotia.OE.UiCore
{
    public interface IWindowHelper
    {     
        void HideFromAltTab(Form window); 
        void MoveToPosition(Form window, int margin, WindowPosition pos, int width, int height);  
        void MoveToNotificationArea(Form window, int margin);
        void MoveToCenter(Form window);
    }
}
