/*
 * Show and hide hooks that a view model receives for its view.
 */
namespace Dalrotia.PrivacyPal.Infrastructure.Presentation
{
    public interface IViewModelEvents
    {
        bool OnShowView();
        void OnHideView();
    }
}
