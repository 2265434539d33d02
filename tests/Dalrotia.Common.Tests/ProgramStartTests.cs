/*
 * Starts two console programs under Mono as separate processes and checks their exit codes and
 * standard output. Run builds the command line from the test's base directory, captures the
 * output, and fails the test if the program runs longer than a minute. The process starter tests
 * rely on Unix exit codes keeping only the low eight bits of the value a program returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Dalrotia.Common.Tests
{
    /// <summary>The console programs of the leaf parts, started under Mono as the README starts them.</summary>
    public class ProgramStartTests
    {
        private static (int ExitCode, string Output) Run(string exe, string arguments)
        {
            // The executable path is quoted so that a base directory with spaces stays one
            // argument.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Output is read to the end before the wait, so a full output pipe cannot stall
                // the child.
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return (process.ExitCode, output);
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("a b")]
        public void CheckWindows10DriversRejectsAnythingButOneFolder(string arguments)
        {
            var (exitCode, output) = Run("CheckWindows10Drivers.exe", arguments);

            // Empty arguments and two arguments must both give exit code 2 and the invalid command
            // line message.
            Assert.Equal(2, exitCode);
            Assert.Contains("Invalid command line", output);
        }

        [Fact]
        public void ProcessStarterReturnsTheStartedProcessId()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var pidFile = Path.Combine(folder, "pid");
            var script = Path.Combine(folder, "child.sh");
            // The child script writes its own process id to the pid file.
            File.WriteAllText(script, "#!/bin/sh\necho $$ > " + pidFile + "\n");
            Process.Start("chmod", "+x " + script).WaitForExit();

            var (exitCode, _) = Run("Dalrotia.GameBooster.ProcessStarter.exe", script);

            // The script may write after the starter has exited, so this polls up to 100 times at
            // 100 ms, about 10 seconds, for a non-empty file.
            for (var i = 0; i < 100 && (!File.Exists(pidFile) || new FileInfo(pidFile).Length == 0); i++)
            {
                System.Threading.Thread.Sleep(100);
            }

            var pid = int.Parse(File.ReadAllText(pidFile).Trim());
            // Only the low byte of the id reaches the exit code; a pid of 4660 would give 4660 &
            // 0xFF = 52.
            Assert.Equal(pid & 0xFF, exitCode);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ProcessStarterExitsWithMinusOneWhenNothingStarts()
        {
            var (exitCode, _) = Run("Dalrotia.GameBooster.ProcessStarter.exe", "/nonexistent/program");

            // A returned -1 shows up as 255, since -1 & 0xFF = 255.
            Assert.Equal(255, exitCode);
        }
    }
}
