 /*
  * Argument naming one drive as a single char.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class TrimDefragmenterArgs
        : DefaultArgs
    {
        public char Drive { get; set; }
    }
}
