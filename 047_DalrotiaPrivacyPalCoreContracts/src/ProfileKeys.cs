/*
 * Profile key constant for the selected level; its value matches its name.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public static class ProfileKeys
    {
        public const string SelectedLevel = "SelectedLevel";
    }
}
