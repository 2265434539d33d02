namespace Dalrotia.OE.Ui
{
    using System.Reflection;
    using Dalrotia.OE.UiCore;

    /// <summary>
    /// Builds the page shown when the installation is damaged. Any failure while reading the
    /// template, strings or logo falls back to a fixed plain-text message, so callers always
    /// receive a non-null string.
    /// </summary>
    public class ErrorHtmlMessageHelper
    {
        /// <summary>
        /// The method returns a proper HTML message to inform the user depending on the language.
        /// The message is read from a file that lies embedded within the EvreBexUi assembly. The assembly is far more safe
        /// against bit corruptions than the app.config in case it contains new translations.
        /// Additionally the method embeds the logo that is stored as a resource within the assembly.
        /// In case of errors self the method will return a clean text string in english which can than be used to set a
        /// message box.
        /// </summary>
        public static string GetHtmlMessage()
        {
            try
            {
                // Get the template from file
                var htmlTemplate = ResourceHelper.GetFile(Assembly.GetExecutingAssembly(), "ErrorMessageTemplate.html");
                // Get the message from the resources
                var message = Properties.ResourcesEvreBexUi.launcherDamagedErrorMessage;
                // The placeholders are replaced one after another, so a value containing a later
                // placeholder token would itself be substituted too.
                var headline = Properties.ResourcesEvreBexUi.launcherDamagedErrorHeadline;
                // Load the logo from the resources
                var logo = ResourceHelper.GetImageAsBase64(Assembly.GetExecutingAssembly(), "OELogo.png");
                // Attach the message and product name
                var result = htmlTemplate.Replace("%%LOGO%%", logo).Replace("%%PRODUCTNAME%%", "Dalrotia").Replace("%%ERRORHEADLINE%%", headline).Replace("%%ERRORMESSAGE%%", message);

                return result;
            }
            catch
            {
                // Plain text rather than HTML, so it can be shown in a message box when the
                // embedded resources cannot be read.
                return "Corrupted files! The Dalrotia Connect installation was damaged. Run a repair installation to fix it.";
            }
        }
    }
}
