/*
 * Installs a package in two stages. InstallApp checks the package signature and, if it passes,
 * opens a message channel under a new name and relaunches the current executable with elevated
 * rights, passing the package path and that channel name. Messages arriving on the channel drive
 * the rest: output lines update the stored progress and last status text, the exit message becomes
 * the Finished event, and the start message reports the current progress. Open runs before the
 * launch so the named port already exists when messages arrive. A bad signature or an
 * InstallationException from the launch is reported through Finished rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.Connect.Installer.Security;
using Dalrotia.Core;
using Dalrotia.Mixpanel;


namespace Dalrotia.Connect.Installer.Deployment.App
{
	public class AppInstaller : IAppInstaller, IDisposable
	{
		/// <summary>
		/// Lines starting with this carry a percentage, e.g. "installer:%42.5" gives 42.5; lines
		/// starting with InstallerMessagePrefix carry status text.
		/// </summary>
		private const string InstallerProgressMessagePrefix = "installer:%";
		private const string InstallerMessagePrefix = "installer: ";

		/// <summary>
		/// We expect that install finished with no failures up to now.
		/// </summary>
		private const int InstallerExitCodeSuccess = 0;

		private readonly IAppInstallerMessageReceiver messageReceiver;
		private readonly IAuthorizationContext processStarter;
		private readonly IPackageSignatureChecker packageSignatureChecker;

		/// <summary>
		/// Shared between InstallApp, which resets it to 0, and the output handler, which
		/// overwrites it on each progress line.
		/// </summary>
		private float progress;
		/// <summary>
		/// Holds the last status text seen; on a non-zero exit it becomes the error message, or
		/// stays null if no status line arrived.
		/// </summary>
		private string lastInstallerMessage;

		private bool disposed;

		public AppInstaller(IAppInstallerMessageReceiver messageReceiver, IAuthorizationContext authorizationContext, IPackageSignatureChecker packageSignatureChecker)
		{
			this.processStarter = authorizationContext;
			this.messageReceiver = messageReceiver;
			this.packageSignatureChecker = packageSignatureChecker;

			// Subscribed once for the installer's lifetime, so each message the receiver gets
			// flows into the handlers below.
			this.messageReceiver.MessageReceived += this.MessageReceiver_MessageReceived;
		}

		public event EventHandler<ProgressEventArgs> ProgressChanged;

		public event EventHandler<InstallationFinishedEventArgs> Finished;

		public void InstallApp(string path)
		{
			// Even if we don't need filestream just to keep file (or installer can't access this file) - it's important to
			// get guarantee that file will be not modified inside routine.
			using (FileStream packageFileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				PackageSignatureCheckResult signatureCheckResult = this.packageSignatureChecker.IsDalrotiaSignedPackage(path);
				if (!signatureCheckResult.IsValid)
				{
					this.SendAppSignatureErrorMixpanelEvent(path, packageFileStream, signatureCheckResult);

					this.Finished?.Invoke(this, new InstallationFinishedEventArgs(InstallationResult.Error, 8888, "The installation seems to be corrupted. Please try installation again."));
				}
				else
				{
					this.progress = 0;
					// A new GUID per call gives each installation its own port name, so separate
					// runs do not share a channel.
					var channel = Guid.NewGuid().ToString();
					var args = new[]
					{
						string.Format("-install=\"{0}\"", path),
						string.Format("-channel={0}", channel)
					};
					// The elevated process is this same executable, started with the -install and
					// -channel arguments.
					var path2 = Process.GetCurrentProcess().MainModule.FileName;

					try
					{
						this.messageReceiver.Open(channel);
						this.processStarter.StartElevatedProcess(path2, args);
					}
					catch (InstallationException installationException)
					{
						// Only OperationCanceled maps to Cancelled; every other installation error
						// reports Error.
						var resultCode = installationException.InstallationError == InstallationError.OperationCanceled
							? InstallationResult.Cancelled
							: InstallationResult.Error;

						this.Finished?.Invoke(this, new InstallationFinishedEventArgs(resultCode, InstallerExitCodeSuccess, string.Empty));
					}
				}
			}		
		}

		private void SendAppSignatureErrorMixpanelEvent(string path, FileStream stream, PackageSignatureCheckResult signatureCheckResult)
		{
			IEventTracker internalTracker = Telemetry.Tracker.Instance;
			string eventName = "App Signature Error";

			Dictionary<string, object> properties = new Dictionary<string, object>
			{
				{ "Status", signatureCheckResult.SignatureInfo?.Status ?? string.Empty},
				{ "Cerificate Name", signatureCheckResult.SignatureInfo?.Certificate.Name ?? string.Empty},
				{ "Cerificate Hash", signatureCheckResult.SignatureInfo?.Certificate.Hash ?? string.Empty}
			};

			properties.Add("Error Type", signatureCheckResult.ErrorMessage);
			// Error details are cut to at most 255 characters; shorter text is sent whole.
			properties.Add("Error Details", signatureCheckResult.ErrorDetails.Substring(
				0, Math.Min(signatureCheckResult.ErrorDetails.Length, 255) // strip error details
			));
			properties.Add("File Name", Path.GetFileName(path));
			properties.Add("File Path", path);
			properties.Add("File Size", stream.Length.ToString());
			properties.Add("MD5", SystemIOWrapper.SafeGetMd5(path));

			internalTracker.TrackEventAsync(eventName, properties);
		}

		private void MessageReceiver_MessageReceived(object sender, AppInstallerMessageReceivedEventArgs e)
		{
			switch (e.MessageType)
			{
				case AppInstallerMessageType.InstallerOutput:
					this.ProcessInstallerOutputMessage(e);
					break;
				case AppInstallerMessageType.ProcessExited:
					this.ProcessInstallerExitedMessage(e);
					break;
				case AppInstallerMessageType.ProcessStart:
					this.ProcessInstallerStartedMessage(e);
					break;
			}
		}

		private void ProcessInstallerExitedMessage(AppInstallerMessageReceivedEventArgs e)
		{
			int exitCode;
			InstallationResult result;
			string errorMessage = null;
			if (!Int32.TryParse(e.MessageData, out exitCode))
			{
				// An unparseable exit code is reported as Int32.MinValue with a fixed message, so
				// it stays apart from any real code.
				exitCode = Int32.MinValue;
				result = InstallationResult.Error;
				errorMessage = "Failed to parse exit code from installer.";
			}
			else if (exitCode == InstallerExitCodeSuccess)
			{
				result = InstallationResult.Succeeded;
			}
			else
			{
				errorMessage = this.lastInstallerMessage;
				result = InstallationResult.Error;
			}

			this.Finished?.Invoke(this, new InstallationFinishedEventArgs(result, exitCode, errorMessage));
		}

		private void ProcessInstallerOutputMessage(AppInstallerMessageReceivedEventArgs e)
		{
			if (e.MessageData.StartsWith(InstallerProgressMessagePrefix, StringComparison.Ordinal))
			{
				// On a parse failure TryParse writes 0 into progress and ProgressChanged still
				// fires; AllowDecimalPoint admits no sign, exponent or surrounding spaces.
				float.TryParse(e.MessageData.Substring(InstallerProgressMessagePrefix.Length), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out this.progress);

				this.ProgressChanged?.Invoke(this, new ProgressEventArgs(this.progress));
			}
			else if (e.MessageData.StartsWith(InstallerMessagePrefix, StringComparison.Ordinal))
			{
				this.lastInstallerMessage = e.MessageData.Substring(InstallerMessagePrefix.Length);
			}
		}

		private void ProcessInstallerStartedMessage(AppInstallerMessageReceivedEventArgs e)
		{
			// Reports the progress as it stands, normally the 0 set by InstallApp.
			this.ProgressChanged?.Invoke(this, new ProgressEventArgs(this.progress));
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only the first call disposes the authorization context and message receiver passed
			// to the constructor.
			if (!this.disposed)
			{
				if (disposing)
				{
					this.processStarter.SafeDispose();
					this.messageReceiver.SafeDispose();
				}

				this.disposed = true;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}
	}
}
