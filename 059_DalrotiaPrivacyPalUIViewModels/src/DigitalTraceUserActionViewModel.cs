/*
 * Declares a two-value feedback enum and two change-notification delegates, each of which passes
 * the changed list item as sender.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public enum FeedbackType
    {
        OnGoing,
        Triggered
    }

    public delegate void ProfileFineTuningsItemChangedEventHandler(ProfileFineTuningsItem sender);

    public delegate void ProfileQuestionaireListItemChangedEventHandler(ProfileQuestionaireListItem sender);
}
