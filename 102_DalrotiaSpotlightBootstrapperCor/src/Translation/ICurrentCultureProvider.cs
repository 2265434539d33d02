/*
 * Gives the language as a four-letter string, and returns cultures for the current setting, the
 * local machine and the last logged-on user.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Translation
{
    using System.Globalization;

    public interface ICurrentCultureProvider
    {
        string FourLetterLanguage { get; }

        CultureInfo GetCultureInfo();

        CultureInfo GetLocalMachineLanguageCulture();

        CultureInfo GetLastLoggedOnUserCulture();
    }
}
