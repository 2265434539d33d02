/*
 * Signals a network status change through one event that carries no status value.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    #region Uses

    using System;

    #endregion

    public interface INetworkStatusListener
    {
        event EventHandler StatusChanged;
    }
}
