/*
 * A service module found through MEF that, when started, sets cookies through every imported
 * cookie accessor. Stop only reports success, and session changes are ignored.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceProcess;
using Dalrotia.OE.BrowserExtension;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IServiceModule))]
    public class BrowserCookies : IServiceModule
    {
        private readonly IEnumerable<ICookieAccessor> cookieAccessors;

        [ImportingConstructor]
        public BrowserCookies([ImportMany]IEnumerable<ICookieAccessor> cookieAccessors)
        {
            this.cookieAccessors = cookieAccessors;
        }

        public string Name { get { return "BrowserCookies"; } }

        public bool Start()
        {
            // If one accessor throws, Start exits before the remaining accessors run and before
            // true is returned.
            cookieAccessors.ToList().ForEach(c => c.SetCookies());
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
        }
    }
}
