/*
 * Reports whether the host has a battery, plus its charge, wear and health, by combining Windows
 * Forms PowerStatus with three WMI queries. GetBatteryInfo runs each query through
 * GetManagementObjectCollection and sums capacities across every returned battery object. It maps
 * status strings with GetSmartStatusFromString and packs everything into one BatteryInfo. Charge,
 * remaining time and charging state come only from PowerStatus, so they are filled in even when
 * the WMI part throws.
 */
using System;
using System.Management;
using System.Windows.Forms;

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	public class HostBatteryService : HostBaseService, IBatteryServiceHost
	{
		public BatteryGetBatteryInfo GetBatteryInfo()
		{
			// Read before the try so the catch branch can still report charge, remaining time and
			// line power when WMI fails.
			PowerStatus powerStatus = SystemInformation.PowerStatus;

			uint designTotalCapacity = 0;
			uint fullChargedTotalCapacity = 0;
			var health = SmartStatus.Unknown;
			bool hasBattery = false;
			float capacityPercentage = 0;

			try
			{
				// get design capacity
				var moc = GetManagementObjectCollection("\\\\.\\root\\wmi", "SELECT DesignedCapacity from BatteryStaticData");
				// Capacities of all returned batteries are summed, so a machine with two packs
				// reports their combined design capacity; any returned property marks a battery as
				// present.
				foreach (var o in moc)
				{
					var manObj = (ManagementObject)o;
					foreach (var prop in manObj.Properties)
					{
						designTotalCapacity += (uint)prop.Value;
						hasBattery = true;
					}
				}

				// get full charged capacity
				moc = GetManagementObjectCollection("\\\\.\\root\\wmi", "SELECT FullChargedCapacity from BatteryFullChargedCapacity");
				foreach (var o in moc)
				{
					var manObj = (ManagementObject)o;
					foreach (var prop in manObj.Properties)
					{
						fullChargedTotalCapacity += (uint)prop.Value;
						hasBattery = true;
					}
				}

				// calculate capacity
				try
				{
					// Ratio of full-charge to design capacity, e.g. 45000 / 50000 = 0.9, which is
					// later stored as CapacityPercentage 90.
					capacityPercentage = ((float)fullChargedTotalCapacity / designTotalCapacity);
				}
				catch
				{ }

				// get battery status
				moc = GetManagementObjectCollection("\\\\.\\root\\cimv2", "SELECT Status, EstimatedRuntime from Win32_Battery");
				foreach (var o in moc)
				{
					var manObj = (ManagementObject)o;
					// Only string values are mapped. Health is replaced only while it is still
					// Unknown or OK, so the first Degraded or Pred Fail result sticks: OK then
					// Degraded gives Degraded, and Degraded then OK stays Degraded.
					foreach (var prop in manObj.Properties)
					{
						string value = prop.Value as string;
						if (value != null)
						{
							if (health == SmartStatus.Unknown || health == SmartStatus.OK)
							{
								health = GetSmartStatusFromString(value);
								hasBattery = true;
							}
						}
					}
				}

				// BatteryLifePercent is a fraction from 0 to 1, so 0.75 is reported as
				// ChargePercentage 75.
				return new BatteryGetBatteryInfo
				{
					Response = EResponse.Ok,
					BatteryInfos = new BatteryInfo
					{
						HasBattery = hasBattery,
						ChargePercentage = (int)(powerStatus.BatteryLifePercent * 100),
						RemainingTime = new TimeSpan(0, 0, powerStatus.BatteryLifeRemaining),
						IsCharging = (powerStatus.PowerLineStatus == PowerLineStatus.Online),
						CurrentCapacity = fullChargedTotalCapacity,
						DesignCapacity = designTotalCapacity,
						CapacityPercentage = (uint)(capacityPercentage * 100),
						Health = health
					}
				};
			}
			catch (Exception ex)
			{
				// A WMI failure still answers Ok, but with HasBattery false and whatever capacity
				// and health values were gathered before the exception.
				Log.Info(LogModule.TelemetryCollector, string.Format("No battery found or error occurred: {0}", ex), false);

				return new BatteryGetBatteryInfo
				{
					Response = EResponse.Ok,
					BatteryInfos = new BatteryInfo
					{
						HasBattery = false,
						ChargePercentage = (int)(powerStatus.BatteryLifePercent * 100),
						RemainingTime = new TimeSpan(0, 0, powerStatus.BatteryLifeRemaining),
						IsCharging = (powerStatus.PowerLineStatus == PowerLineStatus.Online),
						CurrentCapacity = fullChargedTotalCapacity,
						DesignCapacity = designTotalCapacity,
						CapacityPercentage = (uint)(capacityPercentage * 100),
						Health = health
					}
				};
			}
		}

		/// <summary>
		/// Connects to the given WMI namespace on the local machine and runs the WQL query there;
		/// connection and query errors propagate to the catch in GetBatteryInfo.
		/// </summary>
		private ManagementObjectCollection GetManagementObjectCollection(string scope, string query)
		{
			var managementScope = new ManagementScope(@scope);
			managementScope.Connect();
			var objectQuery = new ObjectQuery(@query);
			ManagementObjectSearcher objMOS = new ManagementObjectSearcher(managementScope, objectQuery);

			return objMOS.Get();
		}

		/// <summary>
		/// Matches Win32_Battery status text exactly and case-sensitively; "Pred Fail" becomes
		/// SelfTestFailed, and any unlisted text becomes Unknown.
		/// </summary>
		private SmartStatus GetSmartStatusFromString(string status)
		{
			switch (status)
			{
				case "OK":
					return SmartStatus.OK;
				case "Degraded":
					return SmartStatus.Degraded;
				case "Pred Fail":
					return SmartStatus.SelfTestFailed;
				default:
					return SmartStatus.Unknown;
			}
		}
	}
}
