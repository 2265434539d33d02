/*
 * Delegate taking a property with its old and new values, returning nothing.
 */
namespace Dalrotia.PrivacyPal.Infrastructure.Common {
    public delegate void IndexedPropertyChangedEventHandler(
        object property, 
        object oldValue,
        object newValue
    );
}
