using System.Runtime.Serialization;

namespace Dalrotia.OE.AvConnector.Interface
{
	/// <summary>
	/// DalroTia services status data.
	/// </summary>
	[DataContract]
	public class AvServicesStatusData : System.ICloneable
	{
		/// <summary>
		/// Enums are stored as integers so the serialized form carries the numeric values, for
		/// example Active becomes 3.
		/// </summary>
		public AvServicesStatusData(
			AvModuleStatus guardStatus,
			AvModuleStatus webGuardStatus,
			AvModuleStatus firewallStatus,
			AvModuleStatus mailguardStatus,
			SystrayStatus systrayStatus)
		{
			GuardStatus = (int)guardStatus;
			WebGuardStatus = (int)webGuardStatus;
			FirewallStatus = (int)firewallStatus;
			MailguardStatus = (int)mailguardStatus;
			// The ushort cast widens to int on assignment; UmbrellaOpen becomes 1.
			SystrayStatus = (ushort) systrayStatus;
		}

		/// <summary>
		/// Default constructor for json serialization
		/// </summary>
		public AvServicesStatusData()
		{

		}

		/// <summary>
		/// Guard status; see <see cref="AvModuleStatus"/>.
		/// </summary>
		[DataMember(Name = "guard")]
		public int GuardStatus { get; set; }

		/// <summary>
		/// WebGuard status; see <see cref="AvModuleStatus"/>.
		/// </summary>
		[DataMember(Name = "webguard")]
		public int WebGuardStatus { get; set; }

		/// <summary>
		/// Firewall status; see <see cref="AvModuleStatus"/>.
		/// </summary>
		[DataMember(Name = "firewall")]
		public int FirewallStatus { get; set; }

		/// <summary>
		/// Mailguard status; see <see cref="AvModuleStatus"/>.
		/// </summary>
		[DataMember(Name = "mailguard")]
		public int MailguardStatus { get; set; }

		/// <summary>
		/// Systray status; see <see cref="SystrayStatus"/>.
		/// </summary>
		[DataMember(Name = "umbrella")]
		public int SystrayStatus { get; set; }

		/// <summary>
		/// Clones the current object.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Copies all five members; a new status member must be added here too.
			return new AvServicesStatusData
				{
					GuardStatus = this.GuardStatus,
					FirewallStatus = this.FirewallStatus,
					MailguardStatus = this.MailguardStatus,
					SystrayStatus = this.SystrayStatus,
					WebGuardStatus = this.WebGuardStatus
				};
		}

		/// <summary>
		/// Updates the dalrotia services status data and returns true if the data was changed.
		/// </summary>
		public bool Update(int guardStatus, int mailguardStatus, int webguardStatus, int firewallStatus)
		{
			// Parameter order is guard, mailguard, webguard, firewall, which differs from the
			// constructor's order; callers must match by name.
			bool ret = (GuardStatus != guardStatus ||
				FirewallStatus != firewallStatus ||
				MailguardStatus != mailguardStatus ||
				WebGuardStatus != webguardStatus);

			// SystrayStatus is not touched by Update and keeps its previous value.
			FirewallStatus = firewallStatus;
			GuardStatus = guardStatus;
			MailguardStatus = mailguardStatus;
			WebGuardStatus = webguardStatus;

			return ret;
		}
	}
}
