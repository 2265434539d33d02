/*
 * Empty view model for the Tools settings page; it adds nothing to ViewModel2.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    internal class SettingsToolsPageViewModel : ViewModel2
    {
    }
}
