/*
 * Declares a one-method contract that opens a URI from dashboard parameters.
 */
namespace Dalrotia.OE.UiCore
{
    public interface IPaymentUrlsHandler
    {
        void OpenUri(WinCore.Interface.OpenDashboardParameters parameters);
    }
}
