/*
 * Contract for showing views by identifier as modal windows, dialogs or floating windows, each
 * with an optional view model, title or position. The dialog variants return a nullable result,
 * and CloseWindow closes a window by key.
 */
using System;

namespace Dalrotia.GameBooster.UI.Common
{
    public interface IDialogService
    {
        [Obsolete("Not used anymore")]
        void ShowModalDialog(object viewId, object viewModel);

        void ShowModalWindow(object viewId);

        void ShowModalWindow(object viewId, object viewModel);

        void ShowModalWindow(object viewId, object viewModel, Position position);

        bool? ShowDialog(object ownerViewModel, object viewModel, string popupKey);

        bool? ShowDialog(object viewId);

        bool? ShowDialog(object viewId, string title);

        bool? ShowDialog(object viewId, string title, Position position);

        void ShowFloatingWindow(object viewId);

        void ShowFloatingWindow(object viewId, string title);

        void ShowFloatingWindow(object viewId, string title, Position position);

        void CloseWindow(object key);
    }
}
