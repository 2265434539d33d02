namespace Dalrotia.OE.WinCore.Interface
{
    using System;

    /// <summary>
    /// T must be a reference type. Get also requires a reference-type result, so null can signal an
    /// unmet condition.
    /// </summary>
    public interface IXmlStorage<T> where T : class 
    {
        /// <summary>
        /// Updates the entries with the given action.
        /// </summary>
        /// <param name="action">The action to updated the xml with.</param>
        void Update(Action<T> action);

        /// <summary>
        /// Checks an condition on the given entries.
        /// </summary>
        /// <param name="condition">The condition to check on the xml.</param>
        /// <returns>True if condition matches, otherwise false.</returns>
        bool CheckCondition(Func<T, bool> condition);

        /// <summary>
        /// Gets the parameter in the given condition
        /// </summary>
        /// <typeparam name="TV">Type of the value to get</typeparam>
        /// <param name="condition">The condition act on the xml.</param>
        /// <returns>The xml value if condition is valid, otherwise null.</returns>
        TV Get<TV>(Func<T, TV> condition) where TV : class;
    }
}
