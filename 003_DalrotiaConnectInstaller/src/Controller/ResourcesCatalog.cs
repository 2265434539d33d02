/*
 * Lets page script look up localized strings by resource id through GetText:, the only exposed
 * selector. ResourceManager returns null for an unknown id.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

using Dalrotia.Connect.Installer.Deployment.App;

namespace Dalrotia.Connect.Installer.Controller
{
    public class ResourcesCatalog : NSObject
    {
		[Export("isSelectorExcludedFromWebScript:")]
		public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
		{
			var selectorName = aSelector.Name;	
			if (selectorName == "GetText:")
			{
				return false;
			}

            return true;
        }

        [Export("GetText:")]
        public string GetText(NSString textId)
        {
            return Resources.ResourceManager.GetString((string)textId);
        }
    }
}
