/*
 * Declares the tools settings page view model, which adds no members beyond those inherited from
 * ViewModel2.
 */
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;

using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    class SettingsToolsPageViewModel : ViewModel2
    {
    }
}
