// The view model of the path confirmation dialog GamesViewModel opens when a game's folder is unclear
// (missing from the first commit): the dialog edits GamePath and sets Cancelled.
using Dalrotia.GameBooster.Infrastructure.Presentation;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    public class PathConfirmationDialogViewModel : ViewModel
    {
        public string GamePath { get; set; }
        public bool Cancelled { get; set; }
    }
}
