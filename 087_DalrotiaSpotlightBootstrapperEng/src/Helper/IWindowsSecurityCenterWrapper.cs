using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Specifies the type of security product
	/// </summary>
	public enum ProductType
	{
		/// <summary>
		/// Used to query for registered anti-virus security products. 
		/// </summary>
		Antivirus,
		/// <summary>
		/// Used to query for registered anti-spyware security products. 
		/// </summary>
		AntiSpyware
	}

	/// <summary>
	/// Specifies the states of a antivirus
	/// </summary>
	public enum WscSecurityProductState
	{
		/// <summary>
		/// States are numbered from zero in declared order, so their numbers must not be reordered.
		/// </summary>
		OFF = 0,
		ON,
		SNOOZED,
		REMOVED,
		REGISTER,
		EXPIRED,
		Enabled = ON
	}

	/// <summary>
	/// Specifies the AV signatures state
	/// </summary>
	public enum WscSecuritySignaturesState
	{
		UP_TO_DATE = 0,
		/// <summary>
		/// Signature states use the value 0x10 rather than the next integer.
		/// </summary>
		EXPIRED = 0X10
	}

	/// <summary>
	/// Specifies the security products type
	/// </summary>
	[Flags]
	public enum WscSecurityProvider
	{
		/// <summary>
		/// These are bit flags, so providers combine, for example ANTIVIRUS | ANTISPYWARE = 12.
		/// </summary>
		NONE = 0,
		FIREWALL = 1,
		AUTOUPDATE_SETTINGS = 2,
		ANTIVIRUS = 4,
		ANTISPYWARE = 8,
		INTERNET_SETTINGS = 0x10,
		USER_ACCOUNT_CONTROL = 0x20,
		SERVICE = 0x40
	}
}
