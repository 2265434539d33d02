namespace Dalrotia.OE.UiCore
{
  /// <summary>
  /// Result of ConnectWebOpenMessage
  /// </summary>
  public enum ConnectWebOpenResult
  {
    /// <summary>
    /// ConnectWebOpenMessage was processed successfully.
    /// </summary>
    Success,

    /// <summary>
    /// ConnectWebOpenMessage was not processed due to an error.
    /// </summary>
    Error,
  }
}
