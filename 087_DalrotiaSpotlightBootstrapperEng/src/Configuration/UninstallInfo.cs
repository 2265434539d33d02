using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
	/// <summary>
	/// Contains information for how an application is installed
	/// </summary>
	public class UninstallInfo : OperationInfo
	{
		/// <summary>
		/// Contains information for how the arguments are appended
		/// </summary>
		public ArgumentsAppendMode ArgumentsMode { get; set; }

		/// <summary>
		/// Retry behavior for uninstalling this product. No retries if null.
		/// </summary>
		public IRetryPolicy RetryPolicy { get; set; }

		/// <summary>
		/// Allows to do post-actions and alter the result if something unexpected happens in a certain case.
		/// </summary>
		public Func<OperationResult, OperationResult> PostUninstallAction { get; set; }

		/// <summary>
		/// Allows to track custom properties, based on pre- and post uninstallation statuses.
		/// </summary>
		public Func<OperationResult, System.Collections.Generic.IEnumerable<TrackingProperty>> UninstallTrackingProperties { get; set; }

		/// <summary>
		/// <see cref="ArgumentsMode"/>
		/// </summary>
		public enum ArgumentsAppendMode
		{
			/// <summary>
			/// Appends the argument to the ones given by the description
			/// </summary>
			Append,

			/// <summary>
			/// Ignores the argument given by the description and use the one provided via this class
			/// </summary>
			Overwrite,
			Replace = Overwrite,
			Prepend
		}
	}
}
