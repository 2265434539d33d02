/*
 * Generic delegate that passes a typed key along with the sender and the changed property name.
 */
namespace Dalrotia.Optimizer.Infrastructure.Common
{
    public delegate void PropertyChangedEventHandler<T>( T key, object sender, string propertyName );
}
