/*
 * Lists loaded drivers and exports them to a text file through a start-then-poll protocol.
 * QueryDriverList passes the read of SystemDrivers to TaskFactory.Start and returns at once.
 * GetDriverList then reports progress or the result from the shared busy and ready flags and the
 * cached list. ExportDriverListToFile writes that cached list, so it relies on a query having
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	public class HostDriverListService : HostBaseService, IDriverListServiceHost
	{
		/// <summary>
		/// Set while a read is underway; it blocks a second QueryDriverList and makes GetDriverList
		/// report still running.
		/// </summary>
		private bool _gettingDriverListBusy;
		/// <summary>
		/// True only after a read has stored its list; reset by each new query so a stale result is
		/// not reported as ready.
		/// </summary>
		private bool _driverListReady;
		/// <summary>
		/// Cache filled by the last completed read, shared by GetDriverList and
		/// ExportDriverListToFile.
		/// </summary>
		private List<DriverItem> _driverItems;

		[Dependency]
		public IFileSystemBackend FileSystemBackend { get; set; }

		public DriverQueryResponse QueryDriverList()
		{
			// A query already underway is refused with Error rather than started twice.
			if (_gettingDriverListBusy)
				return new DriverQueryResponse { Response = EResponse.Error };

			_gettingDriverListBusy = true;
			_driverListReady = false;

			TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
			{
				try
				{
					var driverList = new SystemDrivers();
					_driverItems = driverList.DriverItems;
					_driverListReady = true;
				}
				finally
				{
					// Cleared even if reading the drivers throws, so a later query is not refused.
					_gettingDriverListBusy = false;
				}
			});

			return new DriverQueryResponse { Response = EResponse.Ok };
		}

		public DriverListResponse GetDriverList()
		{
			if (_gettingDriverListBusy)
			{
				return new DriverListResponse
				{
					Response = EResponse.FunctionStillRunning,
					Drivers = new List<DriverItem>(),
					Ready = false,
				};
			}


			// Ready with a null cache means the read produced no list, which is reported as Error
			// with an empty list.
			if (_driverListReady)
			{
				if (_driverItems == null)
				{
					return new DriverListResponse
					{
						Response = EResponse.Error,
						Drivers = new List<DriverItem>(),
						Ready = true,
					};
				}

				return new DriverListResponse
				{
					Response = EResponse.Complete,
					Drivers = _driverItems,
					Ready = true,
				};
			}

			// Reached when no query has run yet or the last read threw before setting the ready
			// flag; both look like still running to the caller.
			return new DriverListResponse
			{
				Response = EResponse.FunctionStillRunning,
				Drivers = new List<DriverItem>(),
				Ready = false,
			};
		}

		public DefaultResponse ExportDriverListToFile(FilePathArgs args)
		{
			// The Ok response does not mean the file was written; write failures are only logged
			// from inside the task.
			TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
			{
				var sb = new StringBuilder();
				// Each driver becomes its name on one line followed by tab-indented "label: value"
				// lines, with labels taken from localized column names.
				var format = "\t{0}: {1}";

				foreach (DriverItem item in _driverItems)
				{
					sb.AppendLine(item.Name);
					sb.AppendFormat(format, Localization.DriverListColumnLoadOrder, item.LoadOrder);
					sb.AppendLine();

					sb.AppendFormat(format, Localization.DriverListColumnBaseAddress, item.BaseAddress);
					sb.AppendLine();

					// Size is formatted by FileSizeConverter rather than written as a raw number.
					sb.AppendFormat(format, Localization.DriverListColumnSize, new FileSizeConverter().Convert(item.Size, null, null, null));
					sb.AppendLine();

					sb.AppendFormat(format, Localization.DriverListColumnPublisher, item.Publisher);
					sb.AppendLine();

					sb.AppendFormat(format, Localization.DriverListColumnDescription, item.Description);
					sb.AppendLine();

					sb.AppendFormat(format, Localization.DriverListColumnVersion, item.Version);
					sb.AppendLine();

					sb.AppendFormat(format, Localization.DriverListColumnPath, item.Path);
					sb.AppendLine();
				}

				try
				{
					FileSystemBackend.WriteAllText(args.FilePath, sb.ToString());
				}
				catch (Exception e)
				{
					Log.Error(LogModule.HostDriverListService, MethodBase.GetCurrentMethod().Name + " - Could not write export list to drive: " + e.Message);
				}
			});

			return new DefaultResponse { Response = EResponse.Ok };
		}
	}
}
