/*
 * Names the tray's command-line switches and tests whether an argument list contains one. Matching
 * is on whole arguments, exact and case-sensitive, so "/showminigui" or "/showMiniGui=1" don't
 * count.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceStack.Text;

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

        /// <summary>
        /// Joins the existing arguments with spaces and appends the parameter after one more space.
        /// Example: "/a" and "/b" plus "/c" gives "/a /b /c".
        /// </summary>
        public static string AddParameter(IEnumerable<string> arguments, string parameter)
        {
            return arguments.Join(" ") + " " + parameter;
        }

        private static bool ContainsArgument(IEnumerable<string> arguments, string argument)
        {
            // Returns false for an empty list.
            return arguments.Any(arg => arg == argument);
        }
    }
}
