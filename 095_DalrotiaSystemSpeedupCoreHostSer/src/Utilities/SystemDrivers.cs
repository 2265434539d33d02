/*
 * Builds a list of loaded kernel driver modules by reading the system module table into a managed
 * structure and turning each entry into a DriverItem with its name, load order, base address, size
 * and file version details. The constructor does all of this work, so DriverItems is filled once,
 * at creation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
	public class SystemDrivers
	{
		public SystemDrivers()
		{
			DriverItems = new List<DriverItem>();
			var modules = GetDriverModuleList();
			FillDriverList(DriverItems, modules);
		}

		public List<DriverItem> DriverItems { get; private set; }

		private QuerySystemInformation.SYSTEM_MODULES GetDriverModuleList()
		{
			var pList = QuerySystemInformation.NtQuerySystemModuleInformation();
			QuerySystemInformation.SYSTEM_MODULES modules;
			try
			{
				// A zero pointer and a marshaling failure both fall back to EmptyModule, so a
				// structure is returned either way.
				if (pList == IntPtr.Zero)
					modules = QuerySystemInformation.EmptyModule;
				else
					modules =
						(QuerySystemInformation.SYSTEM_MODULES)Marshal.PtrToStructure(pList,
							typeof(QuerySystemInformation.SYSTEM_MODULES));
			}
			catch
			{
				modules = QuerySystemInformation.EmptyModule;
			}

			// FreeHGlobal does nothing with IntPtr.Zero, so the failed-query case needs no
			// separate check.
			Marshal.FreeHGlobal(pList);
			return modules;
		}

		private void FillDriverList(List<DriverItem> listToBeFilled, QuerySystemInformation.SYSTEM_MODULES modules)
		{
			listToBeFilled.Clear();
			// At most 255 entries are read even when NumberOfModules is larger.
			for (var i = 0u; i < modules.NumberOfModules && i < 255; ++i)
			{
				var fullPathTrimmed =
					Encoding.Default.GetString(TrimAfterNullTermination(modules.ModuleInfo[i].FullPathName))
						.TrimEnd('\x0');
				string name;
				string path;
				// The name comes from the raw kernel path, while the directory and the version
				// data use the path after \SystemRoot and \??\ have been replaced.
				var fullPath = ReplaceSystemRootOfPath(fullPathTrimmed);
				var versionInfo = new FileVersionInfoItem(fullPath);

				try
				{
					name = Path.GetFileName(fullPathTrimmed);
					path = Path.GetDirectoryName(fullPath);
				}
				catch (Exception)
				{
					name = string.Empty;
					path = string.Empty;
				}

				var item = new DriverItem
				{
					Name = name,
					LoadOrder = modules.ModuleInfo[i].LoadOrderIndex,
					BaseAddress = "0x" + modules.ModuleInfo[i].ImageBase.ToString("x"),
					Size = modules.ModuleInfo[i].ImageSize,
					Publisher = versionInfo.Publisher,
					Description = versionInfo.Description,
					Version = versionInfo.FileVersion,
					Path = path
				};

				listToBeFilled.Add(item);
			}
		}

		private string ReplaceSystemRootOfPath(string rootPath)
		{
			// For example, \SystemRoot\System32\drivers\a.sys becomes the SystemRoot environment
			// value followed by \System32\drivers\a.sys, and \??\C:\a.sys becomes C:\a.sys.
			return rootPath.Replace(@"\SystemRoot", Environment.GetEnvironmentVariable("SystemRoot"))
				.Replace(@"\??\", "");
		}

		private byte[] TrimAfterNullTermination(byte[] array)
		{
			var index = 0;
			while (array[index] != 0 && index <= array.Length - 1)
			{
				++index;
			}

			// The terminating zero is kept: for bytes 41 42 00 43 the index stops at 2, so the
			// result is 41 42 00, and the caller's TrimEnd removes the trailing zero.
			var trimmedArray = new byte[index + 1];
			for (var i = 0; i <= index; ++i)
			{
				trimmedArray[i] = array[i];
			}

			return trimmedArray;
		}
	}

	public class FileVersionInfoItem
	{
		public FileVersionInfoItem(string filePath)
		{
			FilePath = filePath;
			var fileVersionInfo = GetFileVersionInfo(FilePath);

			if (fileVersionInfo != null)
			{
				FileVersion = fileVersionInfo.FileVersion;
				Publisher = fileVersionInfo.CompanyName;
				Description = fileVersionInfo.FileDescription;
			}
			else
			{
				FileVersion = string.Empty;
				Publisher = string.Empty;
				Description = string.Empty;
			}
		}

		public string FilePath { get; private set; }
		public string FileVersion { get; private set; }
		public string Publisher { get; private set; }
		public string Description { get; private set; }

		private System.Diagnostics.FileVersionInfo GetFileVersionInfo(string filePath)
		{
			System.Diagnostics.FileVersionInfo versionInfo;
			var wow64Value = IntPtr.Zero;
			// With redirection off, a 32-bit process reads the real System32 files instead of
			// SysWOW64. It is turned back on after the read, whether or not the read succeeded.
			Wow64.Wow64DisableWow64FsRedirection(ref wow64Value);

			try
			{
				versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(filePath);
			}
			catch
			{
				versionInfo = null;
			}

			Wow64.Wow64RevertWow64FsRedirection(wow64Value);
			return versionInfo;
		}
	}
}
