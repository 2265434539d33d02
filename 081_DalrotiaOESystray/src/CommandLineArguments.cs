/*
 * Defines the recognised command-line switches and tests whether an argument list contains one of
 * them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.OE.Systray
{
    public static class CommandLineArguments
    {
        public const string ShowAfterInstallPage = "/showAfterInstallPage";
        public const string ShowMiniGui = "/showMiniGui";
        public const string ConnectToHost = "/connectToHost";
        public const string MakeSystrayVisible = "/makeSystrayVisible";

        public static bool ContainsShowAfterInstallPage(IEnumerable<string> arguments)
        {
            return ContainsArgument(arguments, ShowAfterInstallPage);
        }

        public static bool ContainsShowMiniGui(IEnumerable<string> arguments)
        {
            return ContainsArgument(arguments, ShowMiniGui);
        }

        public static bool ContainsConnectToHost(IEnumerable<string> arguments)
        {
            return ContainsArgument(arguments, ConnectToHost);
        }

        public static bool ContainsMakeSystrayVisible(IEnumerable<string> arguments)
        {
            return ContainsArgument(arguments, MakeSystrayVisible);
        }

        private static bool ContainsArgument(IEnumerable<string> arguments, string argument)
        {
            // Matches whole arguments with ordinal, case-sensitive equality, so "/ShowMiniGui" or
            // "/showMiniGui=1" does not count as ShowMiniGui. Duplicates still return true, and a
            // null list makes Any throw ArgumentNullException.
            return arguments.Any(arg => (arg == argument));
        }
    }
}
