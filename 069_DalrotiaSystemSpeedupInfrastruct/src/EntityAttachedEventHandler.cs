/*
 * Delegate type for callbacks that receive a sender and an untyped entity.
 */
namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public delegate void EntityAttachedEventHandler(object sender, object entity);
}
