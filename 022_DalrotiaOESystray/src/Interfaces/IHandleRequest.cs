/*
 * Declares something that can be closed and can report whether it has been closed.
 */
namespace Dalrotia.OE.Systray.Interfaces
{
    internal interface IHandleRequest
    {
        void Close();

        bool IsClosed();
    }
}
