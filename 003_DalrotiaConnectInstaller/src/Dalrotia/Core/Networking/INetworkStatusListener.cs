/*
 * Publishes a bare StatusChanged event, carrying plain EventArgs, for network status changes.
 */
using System;

namespace Dalrotia.Core.Networking {
	public interface INetworkStatusListener {
		event EventHandler StatusChanged;
	}
}
