/*
 * Entry point that runs either as a one-shot helper process or as the installer UI, depending on
 * the command-line arguments. An install path comes first and runs InstallerExecuter. Otherwise
 * the copyFile, writeProperty and readProperty commands each do one task and return, with results
 * sent through AppInstallerMessageSender on the parsed channel. With none of these, the culture is
 * set from the package language and the AppKit run loop starts.
 */
using System.IO;

using AppKit;
using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.Package;
using Dalrotia.Connect.Installer.REST;

namespace Dalrotia.Connect.Installer
{
	static class MainClass
	{
		static void Main (string[] args)
		{
			// Runs before every branch, so AppKit is initialised in the helper modes as well as
			// the UI.
			NSApplication.Init ();

			var installPath = CommandLineParser.ParseInstallPath (args);
			var channel = CommandLineParser.ParseChannel (args);
			var command = CommandLineParser.ParseCommand (args);

			if (installPath != null) {
                var appInstallerExecuter = new Deployment.App.InstallerExecuter(new Deployment.AppInstallerMessageSender(channel));
				appInstallerExecuter.Execute(installPath);
				return;
			}

			if (command == "copyFile") {
				var source = CommandLineParser.ParseSource(args);
                var destination = CommandLineParser.ParseDestination(args);
                Logger.Instance.Info($"Started copy from {source} to {destination}");
				var messageSender = new Deployment.AppInstallerMessageSender(channel);
				using (var executor = new CopyCommandExecutor(messageSender, new FileInfo(source), destination)) {
					executor.Execute();
				}
                return;
			}

			if (command == "writeProperty") {
                var sourcePath = CommandLineParser.ParseSource(args);
                // The property value is the text of the file at the source path, not the argument
                // itself.
                AppProperties.Write(CommandLineParser.ParseProperty(args), File.ReadAllText(sourcePath));
				return;
			}

			if (command == "readProperty") {
                var property = AppProperties.Read(CommandLineParser.ParseProperty(args));
                // A missing property is sent back as an empty string, never null.
                new Deployment.AppInstallerMessageSender(channel).Send(AppInstallerMessageType.PropertyRead, property ?? string.Empty);
				return;
			}

			// Set before the run loop starts so the UI loads in the package language.
			CultureSetter.SetCulture(PackageInfo.Current.Language);
			NSApplication.Main (args);
		}
	}
}
