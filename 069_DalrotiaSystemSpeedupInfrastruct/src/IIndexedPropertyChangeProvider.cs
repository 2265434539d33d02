namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    /// <summary>
    /// delegate for notification about a coming property value change
    /// </summary>
    /// <param name="property">data table key</param>
    /// <param name="oldValue">old data</param>
    /// <param name="newValue">new value</param>
    /// <returns>value to be stored</returns>
    public delegate object BeforeIndexedPropertyChangedHandler(object property, object oldValue, object newValue);

    /// <summary>
    /// notification that a property value has changed
    /// </summary>
    /// <param name="property">data table key</param>
    /// <param name="oldValue"> old value</param>
    /// <param name="newValue">new value</param>
    public delegate void IndexedPropertyChangedEventHandler(object property, object oldValue, object newValue);

    /// <summary>
    /// value getter interception, event view
    /// </summary>
    /// <param name="property">data table key</param>
    /// <param name="value">uncorrected stored value</param>
    /// <returns>getter result</returns>
    public delegate object GetIndexedPropertyEventHandler(object property, object value);

    /// <summary>
    /// provide a way to store intercept events about property value changes / getting
    /// </summary>
    public interface IIndexedPropertyChangeProvider : IIndexedExplicit
    {
        /// <summary>
        /// previous chain-head value store as a proxy target
        /// </summary>
        IIndexedExplicit ConsumerPropertiesTable { get; set; }

        /// <summary>
        /// The handler's return value is what gets stored, so a handler that returns newValue
        /// leaves the write as it was.
        /// </summary>
        event BeforeIndexedPropertyChangedHandler OnBeforeIndexedPropertyChanged;
        event GetIndexedPropertyEventHandler OnGetIndexedProperty;
        /// <summary>
        /// Raised after each write, including writes that left the value unchanged.
        /// </summary>
        event IndexedPropertyChangedEventHandler OnIndexedPropertyChanged;
    }
}
