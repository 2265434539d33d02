namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// <summary>
    /// None is -1, so a zero default means Current and not None. Keep these explicit numbers
    /// stable.
    /// </summary>
    public enum PrivacyLevel
    {
        None = -1,
        Current = 0,
        Light = 1,
        Standard = 2,
        Custom = 3,
        Initial = 4,
        CurrentChanged = 5,

        // Members the code uses that the enum lacked
        Factory,
        High,
        Manual,
        Relaxed,
        Suggested,
        Unknown,
        Questionaire // used by 059's questionnaire
    }
}
