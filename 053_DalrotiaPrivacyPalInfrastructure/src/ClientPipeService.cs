/*
 * Client side of a request/response channel over a local named pipe, meant to be subclassed: the
 * subclass supplies PipeName through GetNewConnectionPipeName, and this class connects through a
 * MessageCoordinator, keeps the token from the connect reply and stamps it on every outgoing
 * message. SendRequest names the message after the method passed in. SendMessage checks or
 * restores the connection, serializes the message and waits for the reply string, retrying once
 * over a fresh connection when the reply is empty. Connection state lives both in _connected and
 * in the coordinator's stream, and IsConnected reconciles the two under a lock.
 */
using System;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes
{
	public abstract class ClientPipeService : ServiceCommunicationBase, IDisposable
	{
		protected delegate void ConnectionStatusChangeEventHandler(ClientPipeService sender);

		private readonly MessageCoordinator _coordinator;

		/// <summary>
		/// Set after a reply longer than 10000 characters, for example one of 12000; the next
		/// SendRequest clears it and forces a full collection before sending.
		/// </summary>
		private bool _gcCollectNeeded;

		private bool _connected;

		private string _accessToken;

		private const int ConnectionTimeout = 15000;

		protected string PipeName
		{
			get;
			set;
		}

		/// <summary>
		/// Static, so subscribers hear about connections of every subclass; the argument tells them
		/// which instance connected.
		/// </summary>
		protected static event ConnectionStatusChangeEventHandler OnConnectionEstablished;

		/// <summary>
		/// Must set PipeName; if it is still null or empty afterwards, ConnectStream logs and
		/// returns an empty string.
		/// </summary>
		protected abstract void GetNewConnectionPipeName();

		private string logId()
		{
			return " " + GetType().Name + ".ClientPipeService." + PipeName;
		}

		protected ClientPipeService()
		{
			_coordinator = new MessageCoordinator(() => " mc" + logId());
		}

		/// <summary>
		/// Returns false without reconnecting when no connect has succeeded or after Disconnect;
		/// when the flag is set but the coordinator's pipe dropped, it tears down and returns
		/// whether one full reconnect succeeded.
		/// </summary>
		protected bool IsConnected()
		{
			lock (this)
			{
				if (!_connected)
				{
					return false;
				}
				if (_connected && _coordinator.IsConnected())
				{
					return true;
				}
				Disconnect();
				return Connect().Response == EResponse.Success;
			}
		}

		public void Disconnect()
		{
			Log.Spam(LogModule.PipeClient, "Disconnect " + logId());
			_connected = false;
			_coordinator.Disconnect();
		}

		/// <summary>
		/// Three cases: no stream yet means a fresh handshake whose reply text is parsed into a
		/// DefaultResponse; an existing live stream counts as success; a stream that is no longer
		/// connected counts as NotConnected.
		/// </summary>
		protected DefaultResponse Connect()
		{
			DefaultResponse defaultResponse = null;
			Log.Info(LogModule.PipeClient, "Connect " + logId());
			if (!_coordinator.HasStream())
			{
				defaultResponse = ConnectStream().CreateResponse<DefaultResponse>();
				// CreateResponse returns null when the handshake text deserializes to no message,
				// so that case is turned into NotConnected here.
				if (defaultResponse == null)
				{
					Log.Error(LogModule.Service, "Connect: Invalid response " + logId());
					defaultResponse = new DefaultResponse
					{
						Response = EResponse.NotConnected
					};
				}
			}
			else if (_coordinator.IsConnected())
			{
				Log.Info(LogModule.PipeClient, "connected " + logId());
				defaultResponse = new DefaultResponse
				{
					Response = EResponse.Success
				};
			}
			else
			{
				Log.Error(LogModule.PipeClient, "not connected " + logId());
				defaultResponse = new DefaultResponse
				{
					Response = EResponse.NotConnected
				};
			}
			switch (defaultResponse.Response)
			{
			case EResponse.Success:
				Log.Verbose(LogModule.Service, "Client.Services Connect Success: " + logId());
				_connected = true;
				_accessToken = defaultResponse.Token;
				// Started on a task, so Connect returns without waiting for handlers, even when
				// called under IsConnected's lock.
				TaskFactory.Start("Send connect event for Pipe: " + PipeName, delegate
				{
					if (ClientPipeService.OnConnectionEstablished != null)
					{
						ClientPipeService.OnConnectionEstablished(this);
					}
				});
				break;
			case EResponse.NotConnected:
				Log.Error(LogModule.Service, "Client.Services Connect Error: " + logId());
				break;
			case EResponse.Error:
				Log.Error(LogModule.Service, "Client.Services Connect-Response Error: " + logId());
				break;
			case EResponse.AccessDenied:
				Log.Error(LogModule.Service, "Client.Services Connect Denied: " + logId());
				break;
			default:
				Log.Error(LogModule.Service, "Client.Services Connect invalid: " + logId());
				break;
			}
			return defaultResponse;
		}

		private string ConnectStream()
		{
			string result = string.Empty;
			GetNewConnectionPipeName();
			if (string.IsNullOrEmpty(PipeName))
			{
				Log.Error(LogModule.Service, base.GetType().FullName + "Received no PipeName and/or Token from ClientConnectionService " + logId());
				return result;
			}
			Log.Verbose(LogModule.PipeClient, "Streamer Connect " + logId());
			try
			{
				result = _coordinator.Connect(PipeName, 15000);
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.PipeClient, "Streamer Connect: " + ex.Message);
				Disconnect();
			}
			return result;
		}

		protected virtual string SendRequest(MethodBase mi)
		{
			Message args = new EmptyArgs();
			return SendRequest(args, mi);
		}

		protected virtual string SendRequest(Message args, MethodBase mi)
		{
			args.Method = mi.Name;
			if (_gcCollectNeeded)
			{
				Log.Verbose(LogModule.PipeClient, "SendRequest releasing memory " + logId());
				_gcCollectNeeded = false;
				GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
			}
			Log.Verbose(LogModule.PipeClient, "SendRequest: " + base.GetType().FullName + " method: " + mi.Name);
			string text = SendMessage(args);
			Log.Spam(LogModule.PipeClient, "SendRequest result: " + text);
			if (text.Length > 10000)
			{
				_gcCollectNeeded = true;
			}
			return text;
		}

		/// <summary>
		/// tryReconnectCount allows one retry: an empty reply drops only the coordinator's stream,
		/// the recursive call's IsConnected sees the flag still set and reconnects, and a second
		/// empty reply fully disconnects and returns the empty string.
		/// </summary>
		private string SendMessage(Message args, int tryReconnectCount = 1)
		{
			string text = string.Empty;
			if (!IsConnected())
			{
				Log.Spam(LogModule.PipeClient, "SendMessage - not connected " + logId());
				return text;
			}
			args.Token = _accessToken;
			string data = args.CreateXml();
			Log.Spam(LogModule.PipeClient, "SendMessage: " + data + " count: " + tryReconnectCount + " " + logId());
			text = _coordinator.Send(data, 15010);
			if (string.IsNullOrEmpty(text))
			{
				Log.Error(LogModule.PipeClient, "try resending " + data + " count: " + tryReconnectCount + " " + logId());
				if (tryReconnectCount > 0)
				{
					_coordinator.Disconnect();
					return SendMessage(args, tryReconnectCount - 1);
				}
				Disconnect();
				Log.Error(LogModule.PipeClient, "resending limit reached, returning empty response " + logId());
			}
			Log.Spam(LogModule.PipeClient, "SendMessage: " + data + " response: " + text + " " + logId());
			return text;
		}

		public void Dispose()
		{
			if (_coordinator != null)
			{
				_coordinator.Dispose();
			}
		}
	}
}
