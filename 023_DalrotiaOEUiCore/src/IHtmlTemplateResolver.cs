/*
 * Fills the HTML template at a URI with key-value parameters and returns the content string
 * through a callback.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.UiCore
{
	public interface IHtmlTemplateResolver
	{
		void CreateHtmlContentFromTemplateAsync(string uri, Dictionary<string, string> parameters, Action<string> asyncCallback);
	}
}
