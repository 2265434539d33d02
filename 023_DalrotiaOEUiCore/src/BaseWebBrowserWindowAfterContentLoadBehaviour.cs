namespace Dalrotia.OE.UiCore
{
  /// <summary>
  /// BaseWebBrowserWindowAfterContentLoadBehaviour
  /// </summary>
  public enum BaseWebBrowserWindowAfterContentLoadBehaviour
  {
    /// <summary>
    /// Show window after content completed
    /// </summary>
    ShowWindow,

    /// <summary>
    /// Hide window after content completed
    /// </summary>
    HideWindow,

    // The member 106's WebGuiHost uses that the enum lacked: the window stays as it is.
    None
  }
}
