/*
 * Message carrying a culture code for synchronizing the UI language.
 */
namespace Dalrotia.Optimizer.UI.Common
{
    public class SynchLanguageMessage
    {
        public string CultureCode { get; set; }
    }
}
