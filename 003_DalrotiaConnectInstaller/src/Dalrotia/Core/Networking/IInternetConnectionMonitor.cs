/*
 * Exposes the last known internet connection status and raises StatusChanged when that status
 * changes.
 */
using System;

namespace Dalrotia.Core.Networking {
	public interface IInternetConnectionMonitor {
		event EventHandler StatusChanged;

		InternetConnectionStatus LastKnownStatus { get; } 

		void InitializeAsync();
	}
}
