/*
 * Handler signature for deletion progress, passing the sender and the progress arguments.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void ProgressEventHandler(object sender, DeletionProgressEventArgs e);
}
