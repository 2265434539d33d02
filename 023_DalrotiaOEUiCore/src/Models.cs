namespace Dalrotia.OE.UiCore
{
    public enum IconType
	{
        /// <summary>
        /// Where an icon is shown: the notification area or the taskbar.
        /// </summary>
        SystemTray,
        Taskbar
	}

    public enum ProtectionStatus
    {
        /// <summary>
        /// Zero means the status has not been set yet.
        /// </summary>
        NotSet = 0,
        NotProtected = 1,
        Protected = 2
    }
}
