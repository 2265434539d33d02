/*
 * Delegate receiving a property with its old and new values, returning an object.
 */
namespace Dalrotia.PrivacyPal.Infrastructure.Common {
    public delegate object BeforeIndexedPropertyChangedHandler(
        object property,
        object oldValue,
        object newValue
    );
}
