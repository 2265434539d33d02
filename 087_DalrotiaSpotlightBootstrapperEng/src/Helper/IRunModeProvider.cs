namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// The different running modes a process can be in;
	/// </summary>
	public enum RunMode
	{
		/// <summary>
		/// Regular operation.
		/// </summary>
		Default,

		/// <summary>
		/// The process was restarted by the system and will be run again after logging in.<br/>
		/// We typically keep the same arguments as the original process, with the exception being
		/// <br/>an added suffix that represents the value of this enum <c><i>RunMode</i></c>.
		/// </summary>
		RequireRestart,

		/// <summary>
		/// The process was restarted by our own application and will continue
		/// <br/>operation based on the given arguments.
		/// </summary>
		Resume,
		Install,
		Normal,
		RestartRequired,
		Server,
		StartAfterInstall,
		UiInteractive,
		Uninstall,
		Updater,
		User,
		Weak,
	}

	/// <summary>
	/// Tells under what <see cref="RunMode"/> this process is running.
	/// </summary>
	public interface IRunModeProvider
	{
		/// <summary>
		/// <see cref="RunMode"/>
		/// </summary>
		RunMode RunMode { get;}
	}
}
