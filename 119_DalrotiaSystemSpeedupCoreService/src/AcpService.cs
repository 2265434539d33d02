/*
 * Delegate signatures for a subscription notification, which carries a verb and a path, and for a
 * completed service connection.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void AcpSubscriptionNotification(object sender, string verb, string path);
    public delegate void AcpServiceConnected(object sender);
}
