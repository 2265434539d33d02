/*
 * Lets page scripts look up localized strings by id through GetText, the only selector exposed; an
 * unknown id returns null.
 */
using Foundation;
using ObjCRuntime;

namespace Dalrotia.Connect.Installer
{
    public class ResourcesCatalog : NSObject
    {
        public ResourcesCatalog()
        {
        }

        [Export("isSelectorExcludedFromWebScript:")]
        public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
        {
            switch (aSelector.Name)
            {
                case "GetText:": return false;
                default: return true;
            }
        }

        [Export("GetText:")]
        public string GetText(NSString textId)
        {
            return Resources.ResourceManager.GetString(textId);
        }
    }
}
