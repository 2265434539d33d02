/*
 * Handler signature for setting changes, passing the sender and the set arguments.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void SettingsValueChangedEventHandler(object sender, SettingsSetArgs e);
}
