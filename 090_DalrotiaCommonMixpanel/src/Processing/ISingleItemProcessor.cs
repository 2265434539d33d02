namespace Dalrotia.Common.Mixpanel.Processing
{
    /// <summary>
    /// Processes a single item.
    /// </summary>
    interface ISingleItemProcessor<T>
    {
        /// <summary>
        /// Processes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        void Process(T item);
    }
}
