/*
 * Contract to activate a trial, with callbacks that can be set for after activation and after a
 * user-name change.
 */
using System;

namespace Dalrotia.VPN.Core.Win
{
    public interface IUserManagementController
    {
        Action RunAfterTrialActivation { get; set; }
        Action RunAfterUserNameChanged { get; set; }

        void ActivateTrial();
    }
}
