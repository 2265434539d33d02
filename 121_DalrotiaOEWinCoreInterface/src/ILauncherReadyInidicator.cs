/*
 * Contract for setting, and then querying, one launcher ready flag.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface ILauncherReadyInidicator
    {
        void SetReady();

        bool IsReady();
    }
}
