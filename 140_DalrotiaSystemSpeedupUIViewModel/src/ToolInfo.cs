/*
 * Plain data for one entry in a tool list. Its pro-badge command sends an upgrade-now message with
 * the Autorun origin.
 */
using System.Windows.Input;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Expression.Interactivity.Core;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class ToolInfo
    {
        public string Name { get; set; }
        public ICommand Command { get; set; }
        public string Description { get; set; }
        public bool ShowProBadge { get; set; }
        
        public ICommand ProBadgeCommand 
        { 
            get 
            {
                // A new ActionCommand is created on every read, so bindings do not share a single
                // instance.
                return new ActionCommand((obj) => Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.Autorun }));
            }
        }
    }
}
