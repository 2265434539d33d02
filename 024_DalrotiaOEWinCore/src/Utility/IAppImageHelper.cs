namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Interface for a helper which provides service image paths.
    /// </summary>
    public interface IAppImageHelper
    {
        /// <summary>
        /// Get the full local path of an service image file.
        /// </summary>
        /// <param name="iconName">Service's icon name.</param>
        /// <returns>
        /// The full local path of the image file.
        /// </returns>
        string GetServiceIconPath(string iconName);

        /// <summary>
        /// Get the full local path of a service images file for services which are avilable for an upgrade.
        /// </summary>
        /// <param name="iconName">Service's icon name.</param>
        /// <returns>
        /// The full local path of the image file.
        /// </returns>
        string GetInactiveServiceIconPath(string iconName);
    }
}
