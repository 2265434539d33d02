/*
 * Message carrying a window message number with its wParam and lParam values.
 */
namespace Dalrotia.Optimizer.UI.Common
{
    public class WindowMessage
    {
        public int Message { get; set; }
        public uint WParam { get; set; }
        public uint LParam { get; set; }
    }
}
