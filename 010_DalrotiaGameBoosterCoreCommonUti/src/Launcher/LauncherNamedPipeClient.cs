/*
 * Sends one text message over a local named pipe and returns the single-line reply, turning
 * connection timeouts and other exceptions into descriptive strings instead of throwing. On OS
 * versions below major version 6 it first writes a JSON prefix with the process id and the handle
 * of a newly created named event. That event is disposed after the pipe closes. Helpers find the
 * pipe name through a two-step registry lookup and test whether the service host process is
 * running.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Dalrotia.GameBooster.Core.CommonUtils.Launcher
{
	public class LauncherNamedPipeClient : ISimpleNamedPipeClient
	{
		private EventWaitHandle m_handle;

		public string SendMessage(string pipeNamem, string message)
		{
			try
			{
				// Given only a name, the client connects to a pipe on the local machine; Connect
				// waits up to 10000 ms and throws TimeoutException when no server accepts.
				NamedPipeClientStream namedPipeClientStream = new NamedPipeClientStream(pipeNamem);
				namedPipeClientStream.Connect(10000);
				if (!namedPipeClientStream.IsConnected)
				{
					Log.Warning(LogModule.General, "Unable to connect to pipe: Not connected");
					return "Message could not be send (could not connect to pipe): Not connected";
				}
				StreamWriter streamWriter = new StreamWriter(namedPipeClientStream);
				StreamReader streamReader = new StreamReader(namedPipeClientStream);
				string result;
				try
				{
					// Order matters: the optional authentication JSON goes out first, then the
					// message, then Flush, and only then does ReadLine wait. ReadLine returns null
					// if the server closes without answering.
					this.InitXPAuthentication(streamWriter);
					streamWriter.Write(message);
					streamWriter.Flush();
					result = streamReader.ReadLine();
				}
				finally
				{
					// The event handle is released only after the pipe has closed, so it stays
					// open for the whole exchange.
					namedPipeClientStream.Close();
					this.DeinitXPAuthentication();
				}
				return result;
			}
			catch (TimeoutException ex)
			{
				Log.Warning(LogModule.General, "Unable to connect to pipe: " + ex.Message);
				return string.Format("Message could not be send (could not connect to pipe): {0}", ex.Message);
			}
			catch (Exception ex)
			{
				Log.Warning(LogModule.General, "Unable to send message: " + ex.Message);
				return string.Format("Message could not be send: {0}", ex.Message);
			}
		}

		/// <summary>
		/// The MasterKey value under HKLM names another key path, which is then read for the value
		/// named by pipe. A missing value gives "", while a missing key makes Registry.GetValue
		/// return null.
		/// </summary>
		public string GetPipeName(string pipe)
		{
			string result = "";
			string text = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\X-AVCSD\\Launcher", "MasterKey", "");
			Log.Spam(LogModule.License, "location: " + text);
			if (!string.IsNullOrEmpty(text))
			{
				result = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\" + text, pipe, "");
			}
			Log.Spam(LogModule.License, "pipe: " + result);
			return result;
		}

		public bool IsPipeAvailable()
		{
			// GetProcessesByName expects a name without extension, so ".exe" is stripped;
			// "available" means only that such a process exists.
			string processName = Path.GetFileNameWithoutExtension("Dalrotia.ServiceHost.exe");
			Process[] processesByName = Process.GetProcessesByName(processName);
			return processesByName.Length > 0;
		}

		private void InitXPAuthentication(StreamWriter pipeStreamWriter)
		{
			if (Environment.OSVersion.Version.Major < 6)
			{
				// Example: process id 1234 and handle 0x2A0 give {"ProcessId":1234,"Handle":672},
				// because IntPtr.ToString writes the handle in decimal.
				Guid guid = Guid.NewGuid();
				string name = "WCF" + guid.ToString();
				EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, name);
				this.m_handle = eventWaitHandle;
				string arg = eventWaitHandle.SafeWaitHandle.DangerousGetHandle().ToString();
				int id = Process.GetCurrentProcess().Id;
				string text = string.Concat(new object[]
				{
					"{\"ProcessId\":",
					id,
					",\"Handle\":",
					arg,
					"}"
				});
				Log.Spam(LogModule.General, "json " + text);
				pipeStreamWriter.Write(text);
				pipeStreamWriter.Flush();
			}
		}

		private void DeinitXPAuthentication()
		{
			if (this.m_handle != null)
			{
				this.m_handle.Dispose();
				this.m_handle = null;
			}
		}
	}
}
