namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Harmful kind of confirmation message
    /// </summary>
    public enum HarmfulItemsConfirmationKind
    {
        /// <summary>
        /// Display harmful message with a single object
        /// </summary>
        Singular,

        /// <summary>
        /// Display harmful message with multiple object
        /// </summary>
        Plural,

        /// <summary>
        /// Harmless action, no need to display a message
        /// </summary>
        None,
    }
}
