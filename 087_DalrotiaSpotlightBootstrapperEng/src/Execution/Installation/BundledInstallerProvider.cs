/*
 * Finds an installer shipped in the current directory, named from the package id and installer
 * type, and can rename it to a custom file name. A missing file or a failed rename yields null
 * instead of an exception.
 */
using System;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	[ExportEx(typeof(IBundledInstallerProvider))]
	public class BundledInstallerProvider : IBundledInstallerProvider
	{
		private readonly IFileSystemUtils _fileSystemUtils;
		private readonly ILogger _logger;

		public BundledInstallerProvider(IFileSystemUtils fileSystemUtils, ILogger<BundledInstallerProvider> logger)
		{
			_fileSystemUtils = fileSystemUtils;
			_logger = logger;
		}

		public FileInfo GetBundledInstaller(String packageId, String customFileName, InstallerType installerType)
		{
			// Only Msi maps to the msi extension and every other type uses exe, so package abc
			// with Msi looks for abc_installer.msi.
			var installerExtension = installerType == InstallerType.Msi ? "msi" : "exe";
			var installerFileName = Path.Combine(_fileSystemUtils.GetCurrentDirectory(), $"{packageId}_installer.{installerExtension}");

			if (!_fileSystemUtils.FileExists(installerFileName))
			{
				return null;
			}

			if (String.IsNullOrEmpty(customFileName))
			{
				return new FileInfo(installerFileName);
			}

			var custominstallerFileName = Path.Combine(Path.GetDirectoryName(installerFileName), customFileName);
			if (!TryRenameFile(installerFileName, custominstallerFileName))
			{
				return null;
			}

			return new FileInfo(custominstallerFileName);
		}

		private Boolean TryRenameFile(String sourceFileName, String destFileName)
		{
			try
			{
				// Any file already at the destination is deleted first so the move can take its
				// place. An exception from either the delete or the move is logged and reported as
				// false.
				if (_fileSystemUtils.FileExists(destFileName))
				{
					_fileSystemUtils.DeleteFile(destFileName);
				}

				_fileSystemUtils.MoveFile(sourceFileName, destFileName);
				return true;
			}
			catch (Exception exception)
			{
				_logger.Error(exception, $"Failed to move {sourceFileName} to {destFileName}");
				return false;
			}
		}
	}
}
