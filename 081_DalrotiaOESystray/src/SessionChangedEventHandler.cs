/*
 * Handler signature for session changes; the args carry the WTSMessage code.
 */
namespace Dalrotia.OE.Systray
{
    public delegate void SessionChangedEventHandler(object sender, Dalrotia.OE.WinCore.Interface.EventArgs<WTSMessage> e);
}
