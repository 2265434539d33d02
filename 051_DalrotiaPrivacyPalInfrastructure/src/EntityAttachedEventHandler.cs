/*
 * Delegate passing a sender and an entity, returning nothing.
 */
namespace Dalrotia.PrivacyPal.Infrastructure.Common {
    public delegate void EntityAttachedEventHandler(object sender, object entity);
}
