/*
 * Declares two delegate signatures that pass only the sender, with no event data.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public delegate void ScanningScannerDetailsClickHandler(object sender);

    public delegate void ScanningScannerIsCheckedEventHandler(object sender);
}
