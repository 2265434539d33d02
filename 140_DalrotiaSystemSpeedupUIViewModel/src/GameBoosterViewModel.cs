/*
 * Backs the game booster view. Its one command records a click event and then starts the
 * GameBooster optimizer plugin. The view-event hooks do no work, and OnShowView always returns
 * true.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
  public class GameBoosterViewModel : ViewModel2, IViewModelEvents
  {
    public object Texts
    {
      get { return Container.Resolve<Localization> (); }
    }

    [Dependency]
    public IMixpanelServiceClient MixpanelService { get; set; }

    #region IViewModelEvents

    /// <summary>
    /// <see cref="IViewModelEvents.OnShowView"/>
    /// </summary>
    public bool OnShowView()
    {
      return true;
    }

    /// <summary>
    /// <see cref="IViewModelEvents.OnHideView"/>
    /// </summary>
    public void OnHideView()
    {
    }
    #endregion

    #region Commands
    public ICommand StartGameBooster
    {
      get
      {
        return GetCommand("StartGameBooster", () =>
        {
          MixpanelHelper.SendClickEvent (MixpanelService, "start game booster");

          // Runs after the click event is sent, so the event is recorded even if the plugin fails
          // to start.
          Utilities.PluginsHelper.Execute (Utilities.OptimizerPlugins.GameBooster, true);
        });
      }
    }
    #endregion
  }
}
