/*
 * Callback signatures for encryption runs: started and finished pass only the sender, while
 * progress, new state and integrity result each add one payload.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void EncryptionStartedEventHandler(object sender);

    public delegate void EncryptionProgressEventHandler(object sender, EncryptionProgressEventArgs e);

    public delegate void EncryptionNewStateEventHandler(object sender, EResponse e);

    public delegate void EncryptionFinishedEventHandler(object sender);

    public delegate void EncryptionIntegrityCheckFinishedEventhandler(object sender, EncryptionIntegrityCheckEventArgs e);
}
