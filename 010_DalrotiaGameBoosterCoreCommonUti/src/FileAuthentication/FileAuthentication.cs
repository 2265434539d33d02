/*
 * Starts one background task that checks a fixed list of the application's assemblies and
 * executables in the base directory. It terminates the process with exit code -42 when that check
 * fails or throws, running the optional failedAction just before. Dispose cancels the token source
 * and waits up to one second for the task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;

namespace Dalrotia.GameBooster.Core.CommonUtils.FileAuthentication
{
    public class FileAuthentication : IDisposable
    {
        /// <summary>
        /// Absolute paths built from the AppDomain base directory, so the list follows wherever the
        /// application is installed.
        /// </summary>
        private readonly  ReadOnlyCollection<string> _assemblies = new ReadOnlyCollection<string>(new List<string>
        {
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.Core.CommonUtils.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.Core.Host.Database.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.Core.Service.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.Core.Service.Interface.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.Core.ErrorReporter.exe"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.Infrastructure.Common.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.Infrastructure.Exception.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.Infrastructure.Presentation.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.Infrastructure.Presentation.ViewModel.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.UI.Application.exe"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.UI.Common.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.UI.Resources.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.UI.Styles.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.UI.ViewModels.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.UI.Views.dll"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImDiskNet.dll"),
        });
        private System.Threading.CancellationTokenSource _cancellationToken;
        private System.Threading.Tasks.Task _backgroundVerifyTask;

        /// <summary>
        /// Returns at once if a task already exists, so verification runs at most once per instance
        /// even on repeated calls.
        /// </summary>
        public void LockAndVerifyAssemblies(System.Action failedAction = null)
        {
            if (_backgroundVerifyTask != null)
            {
                return;
            }

            _cancellationToken = new System.Threading.CancellationTokenSource();
            _backgroundVerifyTask = TaskFactory.Start("Background File Verifier", () =>
            {
                try
                {
                    Log.Verbose(LogModule.Application, "Verifying assemblies");

                    // The two strings passed here are the accepted publisher names; the current
                    // process name and AppDomain are passed along with them.
                    using (var assemblyVerifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain,
                        Process.GetCurrentProcess().ProcessName, new[]
                            {
                            "Dalrotia Operations GmbH & Co. KG",
                            "Dalrotia Operations GmbH",
                            }))
                    {
                        // A false result and any exception follow the same path. failedAction runs
                        // first, because Environment.Exit does not return and nothing after it
                        // would run.
                        if (!assemblyVerifier.LockAndVerifyAssemblies(_assemblies))
                        {
                            failedAction?.Invoke();

                            Environment.Exit(-42);
                        }
                    }
                }
                catch (Exception)
                {
                    failedAction?.Invoke();
                    Environment.Exit(-42);
                    return;
                }
            }, _cancellationToken.Token);
        }
        
        /// <summary>
        /// Waits at most 1000 ms so disposal cannot block indefinitely on a running task; calling
        /// Dispose before LockAndVerifyAssemblies does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_cancellationToken != null)
            {
                _cancellationToken.Cancel();

                if (_backgroundVerifyTask != null)
                {
                    _backgroundVerifyTask.Wait(1000);
                } 
            }
        }
    }
}
