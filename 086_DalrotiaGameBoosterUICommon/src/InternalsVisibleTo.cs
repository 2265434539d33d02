// The UI program registers DialogService (internal here) for the view models that take IDialogService.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Dalrotia.GameBooster.UI.Application")]
