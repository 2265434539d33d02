using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Abstracts the view of time from certain components.
	/// </summary>
	public interface IClock
	{
		/// <summary>
		/// Gets a <see cref="DateTime"/> object that is set to the current date and time on this computer, expressed as the Coordinated Universal Time (UTC).
		/// </summary>
		DateTime UtcNow { get; }

		/// <summary>
		/// Gets a <see cref="DateTime"/> object that is set to the current date and time on this computer, expressed as the local time.
		/// </summary>
		DateTime Now { get; }

		/// <summary>
		/// Gets a <see cref="DateTimeOffset"/> object that is set to the current date and time on this computer, expressed as Coordinated Universal Time (UTC).
		/// </summary>
		DateTimeOffset OffsetUtcNow { get; }
	}
}
