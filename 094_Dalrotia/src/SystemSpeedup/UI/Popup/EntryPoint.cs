using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;

namespace Dalrotia.SystemSpeedup.UI.Popup
{
    public class EntryPoint
    {
        /// <summary>
        /// Runs before Main, so the search order is secured and the libraries are checked before
        /// any code that depends on them loads.
        /// </summary>
        static EntryPoint()
        {
            // by default windows search for dll in this sequence: the directory the .exe is in, current working dir, Windows dir, system32 dir, etc
            StartupDllSearchPath.SecureOrder();

            if (false == (StartupAssemblyLoadVerifier.VerifyCommonTools() && StartupAssemblyLoadVerifier.VerifyAssembly("Dalrotia.SystemSpeedup.UI.Common.dll") &&
                          StartupAssemblyLoadVerifier.VerifyAssembly("Dalrotia.SystemSpeedup.Core.Common.Library.dll")))
            {
                // Exits with -1 if any library check fails, so the app never starts on unverified
                // libraries.
                Environment.Exit(-1);
            }
        }

        [STAThread]
        public static void Main()
        {
            try
            {
                var application = new App();
                application.InitializeComponent();
                application.Run();
            }
            catch (Exception ex)
            {
                // Startup errors are only logged; Main then returns normally.
                Log.Fatal(LogModule.Common, "Application initialization exception: " + ex.Message + "\n" + ex.StackTrace);
            }
        }
    }
}
