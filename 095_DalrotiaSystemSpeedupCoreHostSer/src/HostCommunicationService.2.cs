/*
 * Pipe host service that adds a Stop which acts only while the service is started, guarded by
 * _startLock, which the constructor creates.
 */
#region Usings

using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	public class HostCommunicationService : HostPipeServiceBase
	{
		public HostCommunicationService()
		{
			_startLock = new object();
		}

		/// <summary>
		/// Returns false without stopping when not started; otherwise it stops through the
		/// IHostPipeService interface.
		/// </summary>
		public bool Stop()
		{
			bool toReturn;

			lock (_startLock)
			{
				if (!_started)
					return false;

				((IHostPipeService)this).Stop();
				_started = false;

				toReturn = true;
			}

			return toReturn;
		}
	}
}
