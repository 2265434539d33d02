using System;


namespace Dalrotia.Connect.Installer
{
	public class InstallationProgressEventArgs : EventArgs
	{
		/// <summary>
		/// A value parsed from the installer's "installer:%" output is passed as-is and is not
		/// clamped.
		/// </summary>
		public InstallationProgressEventArgs(float progress)
		{
			this.Progress = progress;
		}

		/// <summary>
		/// Gets the progress [0...1].
		/// </summary>
		/// <value>The progress.</value>
		public float Progress
		{
			get;
			private set;
		}
	}
}
