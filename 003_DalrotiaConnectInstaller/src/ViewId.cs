/*
 * Identifies installer screens, each except Undefined tied by a ViewConfiguration attribute to its
 * controller type and the view name reported to telemetry; Undefined is the zero member and so the
 * default.
 */
using System;
using Dalrotia.Connect.Installer.Controller;
using Dalrotia.Connect.Installer.Telemetry;

namespace Dalrotia.Connect.Installer {
	public enum ViewId {
		Undefined,
		[ViewConfiguration(MixpanelView = Event.Properties.ViewType.Welcome,
			ViewControllerType = typeof(WelcomePageViewController))]
		Start,
		[ViewConfiguration(MixpanelView = Event.Properties.ViewType.Progress,
			ViewControllerType = typeof(DeploymentProgressViewController))]
		Progress,
		[ViewConfiguration(MixpanelView = Event.Properties.ViewType.Complete,
			ViewControllerType = typeof(DeploymentSucceededViewController))]
		FinishSuccess,
		[ViewConfiguration(MixpanelView = Event.Properties.ViewType.Complete,
			ViewControllerType = typeof(DeploymentFailedViewController))]
		FinishError,
		/// <summary>
		/// FinishSkipped reuses the success controller but reports the Skipped view name.
		/// </summary>
		[ViewConfiguration(MixpanelView = Event.Properties.ViewType.Skipped,
			ViewControllerType = typeof(DeploymentSucceededViewController))]
		FinishSkipped,
	}
}
