using System;
using System.Diagnostics;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Xunit;

/// <summary>109's two switches, as its Main runs them (the start itself stops at the signature self-check under Mono).</summary>
public class StarterJobsTests
{
    // -umh: the session file holds the user's environment, which the host then reads for that session.
    // It lives in the product's session folder (common application data), so the test removes it again.
    [Fact]
    public void Umh_writes_the_session_file_with_the_user_environment()
    {
        var helper = new UserModeHelper(Process.GetCurrentProcess().SessionId);
        var existed = File.Exists(helper.GetUserVarsFileName());
        GlobalFunctions.WriteSessionFile(true);
        try { Assert.Equal(Environment.GetEnvironmentVariable("PATH"), helper.GetEnvironmentVar("path")); }
        finally { if (!existed) File.Delete(helper.GetUserVarsFileName()); }
    }

    // -launch: everything after "-launch " is run as typed, a quoted program followed by its arguments.
    [Fact]
    public void Launch_runs_the_rest_of_the_command_line()
    {
        var dir = Path.Combine(Path.GetTempPath(), "ssl-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            var process = ProcessLauncher.ShellExec("\"/bin/mkdir\" \"" + Path.Combine(dir, "started") + "\"");
            Assert.NotNull(process);
            Assert.True(process.WaitForExit(10000));
            Assert.True(Directory.Exists(Path.Combine(dir, "started")));
        }
        finally { Directory.Delete(dir, true); }
    }
}
