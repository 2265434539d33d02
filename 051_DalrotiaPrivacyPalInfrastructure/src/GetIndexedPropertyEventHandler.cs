/*
 * Delegate taking a property and a value, returning an object.
 */
namespace Dalrotia.PrivacyPal.Infrastructure.Common {
    public delegate object GetIndexedPropertyEventHandler(
        object property, object value
    );
}
