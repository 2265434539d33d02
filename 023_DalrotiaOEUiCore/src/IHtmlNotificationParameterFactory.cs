/*
 * Creates notification parameters from a NotifMessageCommand asynchronously and reports them
 * through HtmlNotificationParameterFactory.OnCreated.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
namespace Dalrotia.OE.UiCore
{
	public interface IHtmlNotificationParameterFactory
	{
        void CreateAsync(NotifMessageCommand notifMessageCommand, HtmlNotificationParameterFactory.OnCreated onCreated);
	}
}
