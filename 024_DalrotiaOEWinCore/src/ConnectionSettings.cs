/*
 * Holds one process-wide flag, false by default, that any code may read or set.
 */
namespace Dalrotia.OE.WinCore
{
    public class ConnectionSettings
    {
        private static bool useLongMessageId = false;

        public static bool UseLongMessageId
        {
            get { return useLongMessageId; }
            set { useLongMessageId = value; }
        }
    }
}
