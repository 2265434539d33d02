namespace Dalrotia.GameBooster.Infrastructure.Common
{
    /// <summary>
    /// Defines a <c>IndexedPropertyChangedEventHandler<c> delegate that is
    /// triggered, before the provider changes a value.
    /// </summary>
    /// <param name="property">The indexed property key.</param>
    /// <param name="oldValue">The old value associated.</param>
    /// <param name="newValue">The new value to replace the old value.</param>
    /// <remarks>
    /// Per possible usage, the return value can be considered as optional and will only be used by the change provider.
    /// </remarks>
    /// <returns>The modified value for the event.</returns>
    public delegate object BeforeIndexedPropertyChangedHandler(object property, object oldValue, object newValue);

    /// <summary>
    /// Defines a <c>IndexedPropertyChangedEventHandler<c> delegate.
    /// </summary>
    /// <param name="property">The indexed property key.</param>
    /// <param name="oldValue">The old value associated.</param>
    /// <param name="newValue">The new value for the field.</param>
    public delegate void IndexedPropertyChangedEventHandler(object property, object oldValue, object newValue);

    /// <summary>
    /// Defines a delegate for events pushing a new value for a certained indexed key. The event
    /// handler deligate can optionally deliver a return value. This return value will be counted
    /// as the <c>value</c> payload during the event call.
    /// </summary>
    /// <param name="property">The indexed property key.</param>
    /// <param name="value">The value associated with the indexed property key.</param>
    /// <returns>Instead of the value for that key in the table,
    /// this value will be used as a new preformatted value.</returns>
    /// <remarks>
    /// The return value of this delegate will NOT at ALL manipulate the original table. It is just available for
    /// a view about the actual values.
    /// </remarks>
    public delegate object GetIndexedPropertyEventHandler(object property, object value);

    /// <summary>
    /// Defines a callback to be called, when a new entity has been linked to a parent.
    /// </summary>
    /// <param name="sender">The owner of the new entity.</param>
    /// <param name="entity">The new linked entity.</param>
    public delegate void EntityAttachedEventHandler(object sender, object entity);
}
