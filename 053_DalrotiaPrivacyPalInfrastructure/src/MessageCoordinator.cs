/*
 * Carries text messages over a local named pipe and matches replies to requests. Each outgoing
 * message is framed as "id#text\r\n" with a process-wide increasing id. Connect opens the pipe,
 * requires a first line with id 0 as handshake and then starts a background loop that reads lines
 * and hands them to Received. Send registers a ResponseWatch under its id before writing, then
 * blocks until Received stores the matching reply, a timeout passes, or Disconnect releases every
 * waiter. The _queue dictionary is shared between sending threads and the reader loop and is
 * touched only under its lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using TaskFactory = Dalrotia.PrivacyPal.Core.CommonUtils.TaskFactory;

namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes
{
	public partial class MessageCoordinator : IDisposable
	{
		public delegate string getLogId();

		private getLogId _logId;

		/// <summary>
		/// Static and incremented atomically, so ids are unique across all instances; the first is
		/// 1, which keeps generated ids apart from the handshake's 0.
		/// </summary>
		protected static long _packetId;

		private NamedPipeClientStream _sender;

		private StreamReader _reader;

		private Task _readerLoop;

		private CancellationTokenSource _cancel;

		protected Dictionary<string, ResponseWatch> _queue = new Dictionary<string, ResponseWatch>();

		public MessageCoordinator(getLogId logId)
		{
			_logId = logId;
		}

		public static string AssembleNewMessage(string message, out string id)
		{
			id = Interlocked.Increment(ref _packetId).ToString();
			Log.Spam(LogModule.PipeClient, "Assembled: \"" + message + "\"");
			return AssembleResponse(message, id);
		}

		/// <summary>
		/// Example: message "A:{}" with id "12" becomes "12#A:{}\r\n"; a message already ending in
		/// CRLF gets only the prefix, so each frame is exactly one line for ReadLine.
		/// </summary>
		public static string AssembleResponse(string message, string id)
		{
			if (!message.EndsWith("\r\n"))
			{
				message = id + '#' + message + "\r\n";
			}
			else
			{
				message = id + '#' + message;
			}
			Log.Spam(LogModule.PipeClient, "Assembled: \"" + message + "\"");
			return message;
		}

		/// <summary>
		/// Splits at the first '#': "12#A:{}" gives id "12" and text "A:{}". A missing '#' or one
		/// at position 0 gives an empty id and empty text.
		/// </summary>
		public static string ParseMessage(string message, out string id)
		{
			Log.Spam(LogModule.PipeClient, "ParseMessage: \"" + message + "\"");
			if (!string.IsNullOrEmpty(message))
			{
				int num = message.IndexOf("#");
				if (num > 0)
				{
					id = message.Substring(0, num);
					return message.Substring(num + 1);
				}
			}
			id = string.Empty;
			return string.Empty;
		}

		private bool CreateStreamAndConnectToPipe(string pipeName, int timeout)
		{
			Log.Spam(LogModule.PipeClient, $"Creating pipe stream {pipeName}" + _logId());
			// On a failed connect the stream is disposed and _sender reset to null, so HasStream
			// stays false.
			_sender = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous);
			try
			{
				Log.Spam(LogModule.PipeClient, $"Connecting to pipe {pipeName} ({timeout})" + _logId());
				_sender.Connect(timeout);
				Log.Spam(LogModule.PipeClient, $"Connected to pipe {pipeName}" + _logId());
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.PipeClient, "MessageCoordinator Connect Error: " + ex.Message + _logId());
				_sender.Dispose();
				_sender = null;
			}
			return false;
		}

		public string Connect(string pipeName, int timeout)
		{
			Disconnect();
			string id = string.Empty;
			string result = string.Empty;
			Log.Info(LogModule.PipeClient, "MessageCoordinator Connect" + _logId());
			if (!CreateStreamAndConnectToPipe(pipeName, timeout))
			{
				Log.Warning(LogModule.PipeClient, "MessageCoordinator Connect failed" + _logId());
				return string.Empty;
			}
			_reader = new StreamReader(_sender, Encoding.UTF8);
			// The handshake read runs on a task so the wait can be bounded by the same timeout as
			// the pipe connect.
			if (!TaskFactory.Start("waitForConnection", delegate
			{
				try
				{
					string message = _reader.ReadLine();
					result = ParseMessage(message, out id);
				}
				catch (Exception ex2)
				{
					Log.Warning(LogModule.PipeClient, "MessageCoordinator Connect waitForConnection failed: " + ex2.Message + _logId());
				}
			}).Wait(timeout))
			{
				Log.Warning(LogModule.PipeClient, "Connect timeout" + _logId());
				Disconnect();
				return string.Empty;
			}
			// Only a first line with id "0" and non-empty text counts; that text is returned to
			// the caller as the connect reply.
			if ("0" == id && !string.IsNullOrEmpty(result))
			{
				Log.Info(LogModule.PipeClient, "MessageCoordinator Connect success" + _logId());
			}
			else
			{
				Disconnect();
				return string.Empty;
			}
			_cancel = new CancellationTokenSource();
			_readerLoop = TaskFactory.Start("readerLoop", delegate
			{
				try
				{
					// Counts consecutive empty lines; ReadLine gives null once the stream ends, so
					// a closed pipe ends the loop after six in a row instead of spinning.
					int num = 0;
					while (!_cancel.IsCancellationRequested)
					{
						string text = _reader.ReadLine();
						if (string.IsNullOrEmpty(text))
						{
							num++;
							Log.Warning(LogModule.PipeClient, "MessageCoordinator invalid message" + _logId());
							if (num > 5)
							{
								Log.Error(LogModule.PipeClient, "MessageCoordinator too many invalid messages in series: " + num + _logId());
								break;
							}
						}
						else
						{
							num = 0;
							Received(text);
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning(LogModule.PipeClient, "MessageCoordinator readerLoop failed: " + ex.Message + _logId());
				}
			}, _cancel.Token);
			return result;
		}

		public bool IsConnected()
		{
			return HasStream() && _sender.IsConnected;
		}

		public bool HasStream()
		{
			return _sender != null;
		}

		public void Disconnect()
		{
			Log.Info(LogModule.PipeClient, "MessageCoordinator Disconnect " + _logId());
			// Order matters: cancel, close the streams to unblock a pending ReadLine, wait up to
			// 500 ms for the loop, then set every waiting event so blocked Send calls return; they
			// find their entry gone and return an empty string.
			if (_cancel != null && !_cancel.IsCancellationRequested)
			{
				_cancel.Cancel(throwOnFirstException: false);
			}
			if (_reader != null)
			{
				_reader.Close();
				_reader.Dispose();
				_reader = null;
			}
			if (_sender != null)
			{
				_sender.Close();
				_sender.Dispose();
				_sender = null;
			}
			if (_readerLoop != null)
			{
				_readerLoop.Wait(500);
			}
			_cancel = null;
			lock (_queue)
			{
				foreach (KeyValuePair<string, ResponseWatch> item in _queue)
				{
					item.Value.Received.Set();
				}
				_queue.Clear();
			}
		}

		public string Send(string message, int timeout)
		{
			if (_sender == null)
			{
				return string.Empty;
			}
			string idOut;
			message = AssembleNewMessage(message, out idOut);
			// Registered before the write so a reply that arrives quickly still finds its entry.
			ResponseWatch value = new ResponseWatch();
			lock (_queue)
			{
				_queue.Add(idOut, value);
			}
			try
			{
				if (!TaskFactory.Start("Write", delegate
				{
					byte[] bytes = Encoding.UTF8.GetBytes(message);
					if (_sender == null)
					{
						Log.Error(LogModule.Common, "MessageCoordinator error: sender is null" + _logId());
					}
					else
					{
						_sender.Write(bytes, 0, bytes.Length);
						_sender.Flush();
					}
				}).Wait(timeout))
				{
					Log.Warning(LogModule.PipeClient, "MessageCoordinator timeout sending command: " + idOut + " -> " + message + _logId());
					// Setting the event on timeout or write failure makes the WaitOne below return
					// at once, and the entry's Response is still empty.
					value.Received.Set();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(LogModule.PipeClient, "MessageCoordinator Exception sending command: " + idOut + " -> " + message + " " + ex.Message + _logId());
				value.Received.Set();
			}
			// A send can block for about twice the timeout: once for the write, once for the
			// reply.
			value.Received.WaitOne(timeout);
			lock (_queue)
			{
				if (_queue.ContainsKey(idOut))
				{
					string response = _queue[idOut].Response;
					_queue.Remove(idOut);
					return response;
				}
			}
			Log.Warning(LogModule.PipeClient, "MessageCoordinator result not found: " + idOut + " -> " + message + _logId());
			return string.Empty;
		}

		/// <summary>
		/// Runs on the reader loop; replies whose id has no pending entry, such as ones arriving
		/// after their Send timed out, are logged and dropped.
		/// </summary>
		protected void Received(string message)
		{
			string messageIdOut;
			string response = ParseMessage(message, out messageIdOut);
			if (string.IsNullOrEmpty(messageIdOut))
			{
				Log.Error(LogModule.PipeClient, "Invalid message: " + message + _logId());
				return;
			}
			lock (_queue)
			{
				if (_queue.ContainsKey(messageIdOut))
				{
					_queue[messageIdOut].Response = response;
					_queue[messageIdOut].Received.Set();
				}
				else
				{
					Log.Error(LogModule.PipeClient, "Unknown message: " + message + _logId());
				}
			}
		}

		public void Dispose()
		{
			if (_reader != null)
			{
				_reader.Dispose();
			}
			if (_sender != null)
			{
				_sender.Dispose();
			}
			if (_cancel != null)
			{
				_cancel.Dispose();
			}
		}
	}
}
