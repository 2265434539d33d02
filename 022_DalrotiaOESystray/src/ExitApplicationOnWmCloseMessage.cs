/*
 * Exits the application when a WM_CLOSE message passes the message loop, but returns false so the
 * message is still dispatched.
 */
using System.Windows.Forms;

namespace Dalrotia.OE.Systray
{
    internal class ExitApplicationOnWmCloseMessage : IMessageFilter
    {
        private const int WmCloseMessageID = 0x0010;

        public bool PreFilterMessage(ref Message messageToFilter)
        {
            if (messageToFilter.Msg == WmCloseMessageID)
            {
                Application.Exit();
            }
            return false;
        }
    }
}
