/*
 * Declares the handler signatures that the service interfaces' events use. Scanner finished and
 * progress handlers share one argument type, and the started and license handlers carry only the
 * sender.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public delegate void ScannerFinishedEventHandler(object sender, ScannerProgressEventArgs e);

    public delegate void ScannerStartedEventHandler(object sender);

    public delegate void ScannerProgressEventHandler(object sender, ScannerProgressEventArgs e);

    public delegate void ScannerNewStateEventHandler(object sender, EResponse e);

    public delegate void SettingsValueChangedEventHandler(object sender, SettingsSetArgs e);

    public delegate void ProgressEventHandler(object sender, DeletionProgressEventArgs e);

    public delegate void StartedEventHandler(object sender);

    /// <summary>
    /// Unlike the other delegates, this one has no sender parameter, only the exclusion list
    /// response.
    /// </summary>
    public delegate void OnGetListFinished(ExclusionListResponse response);

    public delegate void LicenseValidatedEventHandler(object sender);
}
