/*
 * Generic delegate passing a key of type T, a sender and a property name.
 */
namespace Dalrotia.PrivacyPal.Infrastructure.Common {
    public delegate void PropertyChangedEventHandler<T>(T key, object sender, string propertyName);
}
