/*
 * Navigates home or to a URI, with flags for checking load state, showing a spinner and bringing
 * the UI forward.
 */
using System;

namespace Dalrotia.OE.UiCore
{
    public interface INavigating
    {
        void NavigateHome(bool checkUriIsLoaded);

        void Navigate(Uri navigatedUri, bool checkUriIsLoaded, bool showSpinningWheelDuringLoading, bool bringUiToForeground);
    }
}
