/*
 * Checks that starting the host's services makes the logon step lower a pending restart count kept
 * in the registry. The test first sets the count to 3. It then builds a host context without
 * running its constructor and gives it a container that the host services module has filled. Next
 * it calls the private start method by reflection and polls the registry until the value drops
 * below 3. Afterwards it puts back the earlier value, or removes it, so the machine's setting is
 * left as it was found.
 */
using System.Reflection;
using System.Threading;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Xunit;

namespace Dalrotia.Optimizer.Tests
{
    public class HostLogonStepTests
    {
        // Once its services are up the host runs the active session's logon step: the boot optimizer's pending
        // restart sequence counts one restart down (then the boot time is measured).
        [Fact]
        public void Host_start_counts_down_a_pending_restart()
        {
            const string key = @"HKEY_LOCAL_MACHINE\Software\Dalrotia\Optimizer\BootOptimizer";
            // Read before the value is set to 3 so the finally block can restore it; null means
            // the value did not exist, and then it is deleted instead.
            var kept = Registry.GetValue(key, "RestartsLeft", null);
            Registry.SetValue(key, "RestartsLeft", 3, RegistryValueKind.DWord);
            try
            {
                using (var container = new UnityContainer())
                {
                    container.Resolve<Core.Host.Services.Module>().Initialize();
                    var type = typeof(Service.HostServiceContext);
                    var context = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
                    type.GetField("_container", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(context, container);
                    type.GetMethod("StartServices", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(context, null);
                    // The default of 3 keeps a missing value from counting as a countdown; the
                    // wait allows up to 20 seconds because the decrement can land after
                    // StartServices returns.
                    Assert.True(SpinWait.SpinUntil(() => (int)Registry.GetValue(key, "RestartsLeft", 3) < 3, 20000));
                }
            }
            finally
            {
                if (kept == null)
                    using (var k = Registry.LocalMachine.OpenSubKey(@"Software\Dalrotia\Optimizer\BootOptimizer", true)) k?.DeleteValue("RestartsLeft", false);
                else
                    Registry.SetValue(key, "RestartsLeft", kept, RegistryValueKind.DWord);
            }
        }
    }
}
