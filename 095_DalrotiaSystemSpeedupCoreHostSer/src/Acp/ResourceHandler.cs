/*
 * Exposes the service's endpoints, quick actions, speedup actions and app statuses over ACP and
 * links the service to the launcher through a named pipe. The constructor wires QuickActionHandler
 * to the quick action and speedup action repositories, so quick action clicks that arrive as
 * speedup action creations reach their delegates. Connect must run before anything else uses the
 * broker: it creates the broker, registers each repository under its path and then opens the pipe.
 * Dispose unregisters the recorded resource ids and disposes the pipe channel.
 */
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.Acp.Resources;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Acp
{
	public sealed class ResourceHandler
	{
		private readonly EndpointRepository _endpointRepository = new EndpointRepository();
		private readonly QuickActionRepository _quickActionRepository = new QuickActionRepository();
		private readonly SpeedupActionRepository _speedupActionRepository = new SpeedupActionRepository();
		private readonly AppStatusRepository _appStatusRepository = new AppStatusRepository();

		private readonly QuickActionHandler _quickActionHandler;

		/// <summary>
		/// Ids returned by the broker for each registration, kept so that Dispose can unregister
		/// them.
		/// </summary>
		private readonly List<string> _registeredResources = new List<string>();

		private AcpMessageBroker _messageBroker;
		private NamedPipeAdapter _namedPipeAdapter;
		private DuplexNamedPipeChannel _duplexNamedPipeChannel;

		public QuickActionRepository QuickActionRepository
		{
			get { return _quickActionRepository; }
		}

		public QuickActionHandler QuickActionHandler
		{
			get { return _quickActionHandler; }
		}

		public AppStatusRepository AppStatusRepository
		{
			get { return _appStatusRepository; }
		}

		public ResourceHandler()
		{
			_quickActionHandler = new QuickActionHandler(_quickActionRepository, _speedupActionRepository);
		}

		public bool Connect()
		{
			_messageBroker = new AcpMessageBroker("speedup");

			RegisterProvider(_endpointRepository, "/endpoints");
			RegisterProvider(_quickActionRepository, "/quickactions");
			RegisterProvider(_speedupActionRepository, "/speedupactions");
			RegisterProvider(_appStatusRepository, "/app-statuses");

			// A failed launcher connection is logged and reported as false, and the resources
			// registered above stay registered.
			try
			{
				ConnectToLauncher();
				return true;
			}
			catch (Exception e)
			{
				Log.Warning(LogModule.Speedup, string.Format("Could not connect to Launcher using ACP: {0}", e)); 
				return false;
			}
		}

		private void ConnectToLauncher()
		{
			// Each call uses a fresh random pipe name.
			_duplexNamedPipeChannel = new DuplexNamedPipeChannel(Guid.NewGuid().ToString(), CreatePipeSecurity(),
				new AuthenticodeAuthorizationService(), new NamedPipeAuthTokenExtractor());
			_namedPipeAdapter = new NamedPipeAdapter(_duplexNamedPipeChannel, new HandshakeProcessor(), new RemoteMessageProcessor(
				_messageBroker, new RemoteResourceRegistrator(_messageBroker), _messageBroker.HostName),
				_endpointRepository, _messageBroker.HostName);
			// The channel and the adapter refer to each other, so the adapter is attached once
			// both exist and before Start is called.
			_duplexNamedPipeChannel.NamedPipeAdapter = _namedPipeAdapter;
			_duplexNamedPipeChannel.Start();
			_namedPipeAdapter.Connect("launcher", "Dalrotia.Launcher.AcpNamedPipe");
		}

		private void RegisterProvider<T>(BaseResourceRepository<T> repository, string path) where T : class
		{
			var resourceLocation = new ResourceLocation {Host = _messageBroker.HostName, Path = path};
			var provider = new ResourceProvider<T>(repository, resourceLocation, _messageBroker);

			_registeredResources.Add(_messageBroker.RegisterResource<T>(provider.ResourceLocation,
				r => provider.HandleMessage(r)));
		}

		private PipeSecurity CreatePipeSecurity()
		{
			PipeSecurity ps = new PipeSecurity();
			// The current user gets full control, LocalSystem and LocalService get read and write,
			// and any authenticated user gets read only.
			ps.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl,
				AccessControlType.Allow));
			ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
				PipeAccessRights.ReadWrite, AccessControlType.Allow));
			ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null),
				PipeAccessRights.ReadWrite, AccessControlType.Allow));
			ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
				PipeAccessRights.Read, AccessControlType.Allow));
			return ps;
		}

		public void Dispose()
		{
			// Without a broker, Connect never ran, so there is nothing to unregister.
			if (_messageBroker != null)
			{
				foreach (var resourceId in _registeredResources)
				{
					_messageBroker.UnregisterResource(resourceId);
				}
				_registeredResources.Clear();
			}

			if (_duplexNamedPipeChannel != null)
				_duplexNamedPipeChannel.Dispose();
		}
	}
}
