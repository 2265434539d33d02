/*
 * Declares a contract for selecting views, closing the main window and showing messages, with two
 * events whose delegates carry either a SelectRequestArgs or a bare view id.
 */
namespace Dalrotia.GameBooster.Infrastructure.Presentation
{
    public delegate void OnViewSelectRequest(object sender, SelectRequestArgs e);
    public delegate void OnViewSelected(object sender, object viewId);

    public interface IPresentationService
    {
        void SelectView(object sender, object viewId);
        
        event OnViewSelectRequest OnViewSelectRequest;

        event OnViewSelected OnViewSelected;

        void CloseMainWindow();

        void ShowMessage(string message, string header);
    }
}
