/*
 * Public face of DashboardAccessor: setup against a communicator proxy, then calls that open
 * dashboard pages, the after-install page or the local connection error page.
 */
using System.Collections.Generic;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface; // (build) OpenDashboardParameters: the fuller WinCore copy (the MiniGui copy is left out)

namespace Dalrotia.OE.MiniGui
{
    public interface IDashboardAccessor
    {
        void Initialize(ICommunicatorClientProxy communicatorProxy);
        void SetUriHandler(IUriHandler uriHandler);
        void UnscribeMessages(ICommunicatorClientProxy communicatorProxy);
        /// <summary>
        /// In DashboardAccessor, true means the login-link request was sent, not that a page is
        /// already shown.
        /// </summary>
        bool OpenDashboard(OpenDashboardParameters parameters);
        void OpenAdministratorDashboardProfile(ulong administratorId);
        void OpenDashboardMainPage();
        void OpenDashboardProfile();
        void OpenDashboardInviteFriends();
        void OpenDashboardFeedback();
        void OpenAfterInstallPage(Dictionary<string, string> extraParams);
        void OpenConnectionErrorPage();
        void OpenDashboardLoginPage();
        void OpenDashboardRegisterPage();
    }
}
