/*
 * Show and hide hooks; OnShowView returning false vetoes SetActivePage's switch.
 */
namespace Dalrotia.GameBooster.Infrastructure.Presentation
{
    public interface IViewModelEvents
    {
        bool OnShowView();

        void OnHideView();
    }
}
