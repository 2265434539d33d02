namespace Dalrotia.OE.WinCore.Interface
{
    using ServiceStack.Text;

    /// <summary>
    /// Validate returns void, so an invalid model can only be signalled by throwing.
    /// </summary>
    public interface IServiceModelValidator
    {
        /// <summary>
        /// Validates the <see cref="JsonObject"/> model that is expected for Service Storage
        /// </summary>
        /// <param name="jsonObject">JsonObject holding service properties</param>
        void Validate(JsonObject jsonObject);
    }
}
