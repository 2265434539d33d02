/*
 * Describes one tool entry: its name, description, run command and whether a pro badge shows. The
 * badge has its own command that broadcasts an upgrade request.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Expression.Interactivity.Core;
using System;
using System.Windows.Input;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class ToolInfo
    {
        public String Name { get; set; }
        public ICommand Command { get; set; }
        public String Description { get; set; }
        public Boolean ShowProBadge { get; set; }

        public ICommand ProBadgeCommand
        {
            get
            {
                // A new command is built on every read; running it sends a ShowUpgradeNowMessage
                // with origin Features through the default Messenger.
                return new ActionCommand(obj =>
                {
                    Messenger.Default.Send(new ShowUpgradeNowMessage()
                    {
                        Origin = ShowUpgradeNowMessageOrigin.Features
                    });
                });
            }
        }
    }
}
