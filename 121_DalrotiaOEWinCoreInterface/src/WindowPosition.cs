namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Position of WebContainer UserControl on top of MainWindow.
    /// Needed when apps to be rendered as UserControls on top of an hosting window.
    /// </summary>
    public enum WindowPosition
    {
        /// <summary>
        /// Keep current position of WebContainer UserControl. Needed when the 
        /// UserControl is rendered on MainWindow.
        /// </summary>
        Current,
        /// <summary>
        /// Position WebContainer UserControl above icon inside MainWindow.
        /// </summary>
        SystrayIconArea,
        /// <summary>
        /// Position WebContainer UserControl in center of MainWindow.
        /// </summary>
        Center,
        /// <summary>
        /// Position WebContainer UserControl to top of MainWindow.
        /// </summary>
        OnTopOfMainWindow,
        // Members the service host (061) uses that the enum lacked.
        Middle, Left,
        // Members the IPM presenter (023) uses that the enum lacked.
        TopLeft, BottomRight,
        // Members the UI core's web windows (023, 106) use that the enum lacked.
        FullScreen, Bottom, NotificationAreaWithAnimation
    }
}
