/*
 * Splits a Windows command-line string into a command and its parameters with the shell's
 * CommandLineToArgvW parser, so quoting and escaping follow Windows rules. The first token becomes
 * Command and the remaining tokens become Parameters. ParameterString joins the parameters back
 * together with single spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Diagnostics.CodeAnalysis;

namespace Dalrotia.OE.WinCore
{
    public class CommandLine
    {
        private static class NativeMethods
        {
            [DllImport("shell32.dll", SetLastError = true)]
            public static extern IntPtr CommandLineToArgvW(
                [MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "trusted")]
        private static string[] CommandLineToArgs(string commandLine)
        {
            // Null or empty input returns no tokens and skips the native parser.
            if (string.IsNullOrEmpty(commandLine))
            {
                return new string[0]; 
            }

            int argc;
            IntPtr argv = NativeMethods.CommandLineToArgvW(commandLine, out argc);
            // A zero pointer means the native call failed, so an empty array is returned instead
            // of throwing.
            if (argv == IntPtr.Zero)
            {
                return new string[0]; 
            }
            try
            {
                var args = new string[argc];
                // argv is a block of argc pointers to UTF-16 strings. Each pointer is read at
                // offset i times IntPtr.Size and copied into a managed string.
                for (var i = 0; i < args.Length; i++)
                {
                    var p = Marshal.ReadIntPtr(argv, i * IntPtr.Size);
                    args[i] = Marshal.PtrToStringUni(p);
                }

                return args;
            }
            finally
            {
                // The native block is released in finally, so it is freed even when reading a
                // string throws.
                Marshal.FreeHGlobal(argv);
            }
        }

        public CommandLine(string commandLineString)
        {
            var arguments = CommandLineToArgs(commandLineString);
            // Example: a quoted path "C:\My App\x.exe" followed by -v 2 gives Command C:\My
            // App\x.exe and Parameters -v and 2. With no tokens, Command is empty and Take(-1)
            // yields an empty list.
            Command = arguments.Length > 0 ? arguments[0] : string.Empty;
            Parameters =
                arguments
                    .Skip(1)
                    .Take(arguments.Length - 1)
                    .ToList();
        }

        /// <summary>
        /// The two parts are joined with one space before parsing, so an unquoted command that
        /// contains spaces is split into several tokens.
        /// </summary>
        public CommandLine(string command, string parameters)
            : this(command + " " + parameters)
        {
        }

        public string Command
        {
            get; private set;
        }

        public List<string> Parameters
        {
            get; private set;
        }

        public string ParameterString
        {
            get
            {
                if (Parameters.Count == 0)
                {
                    return string.Empty;
                }
                // Original quotes are not restored, so a parameter parsed from "My File" comes
                // back as My File without quotes.
                return Parameters.Aggregate((current, next) => current + " " + next);
            }
        }
    }
}
