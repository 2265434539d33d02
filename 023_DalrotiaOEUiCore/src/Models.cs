namespace Dalrotia.OE.UiCore
{
    public enum IconType
	{
        /// <summary>
        /// Where an icon is shown: the notification area or the taskbar.
        /// </summary>
        SystemTray,
        Taskbar,
        // Icon sizes ResourceHelper and the tray (081) use that the enum lacked.
        Large,
        Small
	}

    public enum ProtectionStatus
    {
        /// <summary>
        /// Zero means the status has not been set yet.
        /// </summary>
        NotSet = 0,
        NotProtected = 1,
        Protected = 2,
        // The member the tray's tooltip (022's AvTooltipEntryProvider) uses that the enum lacked: no status to show.
        Invalid = NotSet
    }
}
