/*
 * Clears the Dalrotia start menu folder in one of two ways. CleanLegacyDalrotiaEntries keeps only
 * the product shortcut, removing every other top-level file and each subfolder, while
 * RemoveDalrotiaEntry deletes just that shortcut. The folder path is fixed in the constructor, and
 * both calls do nothing when it is empty or the folder is absent.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine;
using System.IO;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
	/// <summary>
	/// Tidies the Dalrotia folder under the start menu's Programs folder.
	/// </summary>
	[ExportEx(typeof(IStartMenuCleaner), IfAlreadyExported.AppendNotKeyed)]
	public class StartMenuCleaner : IStartMenuCleaner
	{
		private readonly IFileSystemUtils _fileSystemUtils;
		private readonly ILogger _logger;
		private readonly string _dalrotiaStartMenuPath;

		public StartMenuCleaner(IFileSystemUtils fileSystemUtils, ILogger<StartMenuCleaner> logger)
		{
			_fileSystemUtils = fileSystemUtils;
			_logger = logger;
			_dalrotiaStartMenuPath = GetDalrotiaStartMenuPath();
		}

		public void CleanLegacyDalrotiaEntries()
		{
			_logger.Info("Cleaning up legacy dalrotia entries");

			if (!IsDalrotiaStartMenuExisting())
				return;

			_fileSystemUtils.GetDirectories(_dalrotiaStartMenuPath, "*", SearchOption.TopDirectoryOnly)
				.ForEach(dir => _fileSystemUtils.TryDeleteDirectory(dir, true));
			// Files whose names end with the shortcut name, compared ignoring case under the
			// current culture, survive. This filter is the exact complement of the one in
			// RemoveDalrotiaEntry.
			DeleteDalrotiaFilesWhere(
				file => !file.EndsWith(ProductDefinitions.ShortcutName, System.StringComparison.CurrentCultureIgnoreCase)
			);

			_logger.Info("Clean up completed");
		}

		public void RemoveDalrotiaEntry()
		{
			if (!IsDalrotiaStartMenuExisting())
				return;

			_logger.Debug("Deleting start menu shortcut");
			DeleteDalrotiaFilesWhere(
				file => file.EndsWith(ProductDefinitions.ShortcutName, System.StringComparison.CurrentCultureIgnoreCase)
			);
		}

		private bool IsDalrotiaStartMenuExisting()
		{
			if (!string.IsNullOrEmpty(_dalrotiaStartMenuPath) && _fileSystemUtils.DirectoryExists(_dalrotiaStartMenuPath))
				return true;

			_logger.Info($"Nothing to clean up: Dalrotia Start Menu folder not found {_dalrotiaStartMenuPath}");
			return false;
		}

		/// <summary>
		/// Matches only files directly in the folder, and deletes each match through TryDeleteFile.
		/// </summary>
		private void DeleteDalrotiaFilesWhere(System.Func<string, bool> condition)
		{
			_fileSystemUtils
				.GetFiles(_dalrotiaStartMenuPath, "*", SearchOption.TopDirectoryOnly)
				.Where(condition)
				.ForEach(file => _fileSystemUtils.TryDeleteFile(file));
		}

		/// <summary>
		/// An empty start menu path yields an empty string, which IsDalrotiaStartMenuExisting
		/// treats as no folder.
		/// </summary>
		private string GetDalrotiaStartMenuPath()
		{
			var startMenuPath = _fileSystemUtils.GetStartMenuFolderPath();

			return !string.IsNullOrEmpty(startMenuPath)
				? Path.Combine(startMenuPath, "Programs\\Dalrotia")
				: string.Empty;
		}
	}
}
