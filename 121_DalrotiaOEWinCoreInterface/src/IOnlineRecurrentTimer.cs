/*
 * A disposable timer whose only operation besides disposal is Start.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    using System;

    public interface IOnlineRecurrentTimer : IDisposable
    {
        void Start();
    }
}
