/*
 * Final defragmenter page: once its container is set, it registers for optimize result messages
 * but only logs them. Its done command sends a click event and leaves the defragmenter through
 * Exit.
 */
using System.Windows.Input;

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;

namespace Dalrotia.Optimizer.UI.ViewModels.ViewModels.Tools
{
    public class DefragmenterDoneViewModel : DefragmenterBaseViewModel, IViewModelEvents
    {
        protected override void OnContainerSet()
        {
            Messenger.Default.Register<DefragmenterOptimizeResultsMessage>(this, OnDefragmenterOptimizeResultsMessage);
        }

        /// <summary>
        /// Always lets the view be shown.
        /// </summary>
        public bool OnShowView()
        {
            return true;
        }

        public void OnHideView()
        {
        }

        public ICommand DoneCommand
        {
            get
            {
                return GetCommand("DoneCommand", () =>
                {
                    Log.Verbose(LogModule.DalrotiaProtect, "<Defragmenter> Received finished done command");
                    MixpanelHelper.SendClickEvent(MixpanelService, "defragmenter done");
                    Exit();
                });
            }
        }

        private void OnDefragmenterOptimizeResultsMessage(DefragmenterOptimizeResultsMessage msg)
        {
            Log.Verbose(LogModule.DalrotiaProtect, "<Defragmenter> Received optimize results message");
        }

        private void InitializeView()
        {
        }
    }
}
