/*
 * Exit codes the updater process returns, one for each outcome of checking, downloading,
 * installing or verifying.
 */
namespace Dalrotia.SystemSpeedup.Core.Common.Updater
{
    enum ExitCode
    {
        Ok = 0,
        UnknownError = 1,
        UpdateAvailable = 2,
        DownloadError = 4,
        InstallError = 5,
        VerificationError = 6,
        InvalidSignatureError = 7,
        InvalidParameters = 21,
        UnhandledException = 42
    }
}
