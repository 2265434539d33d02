/*
 * Finds junk files by reading the NTFS master file table of chosen local drives, and deletes them
 * on request. ScanForItems picks drives from the "AdditionalLocations" setting (drive C when
 * unset), walks every node and reports each non-directory whose full name ends with a rule's
 * extension as a ScannerFileItem tagged with that rule's category. RepairItem later deletes
 * reported items one at a time. The _canceled flag is cleared when a scan starts, and CancelScan
 * sets it to stop both scan loops.
 */
using System.Collections.Generic;
using System.IO.Filesystem.Ntfs;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	public class JunkMftCleanerBackend : ICleanerBackend
	{

		/// <summary>
		/// Starts true, so calling CancelScan before any scan changes nothing; ScanForItems sets it
		/// to false.
		/// </summary>
		private bool _canceled = true;
		private readonly List<JunkMftCleanerRule> _rules = new List<JunkMftCleanerRule>
		{
			new JunkMftCleanerRule
			{
				// Rules are tried in order and the first match wins.
				Category = "STR_CAT_REPORT_LOGS",
				Subcategory = "STR_SCAT_RL_ACT_TRACES",
				Extensions = new List<string>
				{
					".trc"
				}
			},
			new JunkMftCleanerRule
			{
				Category = "STR_CAT_REPORT_LOGS",
				Subcategory = "STR_SCAT_RL_ACT_TRACES",
				Extensions = new List<string>
				{
					".log",
					"._mp",
					".tmp",
					".bak",
					".gid",
					".old",
					".query",
					"log.txt",
					".temp",
				}
			}
		};
		[Dependency] public ISettingsServiceHost SettingsService { get; set; }

		public int CancelScan()
		{
			if (!_canceled)
			{
				_canceled = true;
			}
			return 0;
		}

		public int FinishRepair()
		{
			return 0;
		}

		public int RepairItem(ICleanerItem item)
		{
			try
			{
				// Only file-content items are handled; null or other content returns -1, as does
				// any exception thrown while deleting.
				if (item != null && item.Content == CleanerItemContent.File)
				{
					var fileItem = (ScannerFileItem) item;
					// The stored attribute bits choose the branch: directories are removed
					// recursively and anything else as a single file. A path that no longer exists
					// still returns 0.
					if ((fileItem.Attributes & (int)FileAttributes.Directory) == 0)
					{
						if (File.Exists(fileItem.Filename))
						{
							File.Delete(fileItem.Filename);
						}
					}
					else
					{
						if (Directory.Exists(fileItem.Filename))
						{
							Directory.Delete(fileItem.Filename,true);
						}
					}
					
					return 0;
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.SSU_Host, "Unable to delete file item (mft): " + ex.Message);
			}
			return -1;
		}

		private List<string> GetScanLocations()
		{
			var response = SettingsService.GetValue(new SettingsGetArgs
			{
				Section = "Scanner",
				Key = "AdditionalLocations",
				Default = ""
			});
			if (response.Response == EResponse.OK && !string.IsNullOrWhiteSpace(response.Value))
			{
				// Each entry is cut to its first character, so "D:\Data;e:" gives "D" and "e",
				// which are later matched case-insensitively against drive roots.
				var locations = response.Value.Split(';');
				return locations.Select(drive => drive.FirstOrDefault().ToString()).ToList();
			}
			return new List<string> {"c"};
		}

		private List<DriveInfo> GetLocalDrives()
		{
			var locations = GetScanLocations();

			var drives = DriveInfo.GetDrives();
			// A drive is kept only if its root letter is listed, it is ready, it is formatted
			// NTFS, and it is fixed or removable.
			return drives.Where(drive => locations.Any(s => s.Equals(drive.RootDirectory.Name.FirstOrDefault().ToString(),StringComparison.InvariantCultureIgnoreCase)) && drive.IsReady && drive.DriveFormat.Equals("ntfs", StringComparison.InvariantCultureIgnoreCase) && (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable)).ToList();
		}

		private ICleanerItem CreateFileItem(string fileName, JunkMftCleanerRule rule)
		{
			return new ScannerFileItem(fileName, false)
			{
				RuleCategory = rule.Category,
				RuleSubcategory = rule.Subcategory,
				Caption = string.Empty
			};
		}

		private JunkMftCleanerRule MatchRule(string fileName)
		{
			// Plain suffix test: "C:\app\server.LOG" matches ".log", and "changelog.txt" matches
			// "log.txt". Returns null when no rule matches.
			return _rules.FirstOrDefault(rule => rule.Extensions.Any(extension => fileName.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase)));
		}

		public int ScanForItems(ICleanerScanCallback callback, int sessionId)
		{
			_canceled = false;
			try
			{
				foreach (var drive in GetLocalDrives())
				{
					if (_canceled)
					{
						break;
					}
					Log.Verbose(LogModule.SSU_Host, "MFT processing: " + drive.Name);
					var ntfsReader = new NtfsReader(drive, RetrieveMode.Minimal);
					var nodes = ntfsReader.GetNodes(drive.Name);
					foreach (var iNode in nodes)
					{
						if (_canceled)
						{
							break;
						}
						if (((int)iNode.Attributes & (int)FileAttributes.Directory) == 0)
						{
							var rule = MatchRule(iNode.FullName);
							if (rule != null)
							{
								callback.OnNewItem(CreateFileItem(iNode.FullName, rule));
								// Progress is reported once per match, with an empty string, not
								// once per node scanned.
								callback.OnProgress(string.Empty);
							}
						}
					}
					Log.Verbose(LogModule.SSU_Host, "MFT finished: " + drive.Name);
				}
			}
			catch (Exception e)
			{
				// Any exception ends the whole scan, skipping the remaining drives, and the method
				// still returns 0.
				Log.Error(LogModule.SSU_Host, "Scan for junk items (mft) fatal error: " + e.Message);
			}
			return 0;
		}

		public int StartRepair(string backupfile)
		{
			return 0;
		}
	}
}
