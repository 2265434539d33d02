/*
 * A named module with Start and Stop, each returning a bool, and a hook that receives a Windows
 * session id and change reason.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    #region Uses

    using System.ServiceProcess;

    #endregion

    public interface IServiceModule
    {
        string Name { get; }

        bool Start();

        bool Stop();

        void OnSessionChange(int sessionId, SessionChangeReason reason);
    }
}
