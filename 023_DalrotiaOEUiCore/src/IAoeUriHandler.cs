/*
 * Handles a URI, either on its own or aimed at a given launcher window.
 */
using System;

namespace Dalrotia.OE.UiCore
{
	public interface IAoeUriHandler
	{
		void Handle(Uri uri);
		void Handle(Uri uri, ILauncherWindow targetWindow);
	}
}
