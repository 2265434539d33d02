using System.Linq;

namespace ST.Engines.Interop.Patch {
  /// <summary>
  /// Representation of the Bulletin severity values from MSSAID
  /// </summary>
  public enum SeverityLevel : int {
    /// <summary>None severity level</summary>
    SeverityLevelNone = 0,
    /// <summary>Critical severity level, should be fixed ASAP</summary>
    Critical = 1,
    /// <summary>Important severity level, should be fixed with caution</summary>
    Important = 2,
    /// <summary>Moderate severity level, fixing could be contemplated</summary>
    Moderate = 3,
    /// <summary>Low severity level, the bulletin has low importance</summary>
    Low = 4
  }
}
