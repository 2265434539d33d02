/*
 * Message carrying the list of cookie entries to keep.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.UI.Common
{
    public class UpdateRemoveCookieMessage
    {
        public List<string> KeepCookieList { get; set; }
    }
}
