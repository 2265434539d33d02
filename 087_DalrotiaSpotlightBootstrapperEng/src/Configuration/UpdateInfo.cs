using Dalrotia.Spotlight.Bootstrapper.Engine.UpdateBridge;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
	/// <summary>
	/// Contains immutable information for an update operation,
	/// <br/>including args, control flags, checks, etc.
	/// <br/><br/>Together with externally specified data, uniquely defines an update.
	/// </summary>
	public sealed class UpdateInfo
	{
		/// <summary>
		/// Late binding must be set before any package install.
		/// </summary>
		public string LastAttemptedUpdateVersion { get; set; }

		/// <summary>
		/// Allows persisting and keeping track of update attempts at a later stage.
		/// </summary>
		public TrackUpdateActionDelegate TrackUpdateAction { get; set; }

		/// <summary>
		/// The args that were used to issue the update.
		/// </summary>
		public CommandParams UpdateRequestCommandParams { get; set; }
	}
}
