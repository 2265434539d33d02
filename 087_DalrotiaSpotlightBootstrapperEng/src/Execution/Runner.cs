/*
 * Runs an executable through an injected process wrapper inside a retry policy of three attempts
 * five seconds apart. The outcome goes to a callback that takes an exit code and whether a restart
 * may be requested. A missing file or directory is handled inside the attempt: it is logged,
 * reported as -1 with restarting disallowed, and returned as false instead of thrown. Any other
 * exception goes to the retry policy; if that still throws, the outer catch logs it, reports -1
 * and returns false. Subclasses override RunProcess to wrap the actual start.
 */
using System;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper.Retry;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    public class Runner : IRunner, IDisposable
    {
        protected const int DefaultFailedExitCode = -1;

        private readonly IExecutableProcess _executableProcess;
        private readonly IRetryPolicy _retryPolicy;

        protected ILogger Logger { get; } = LoggerFactory.GetLogger<Runner>();

        public Runner(IExecutableProcess executableProcess, IRetryPolicy retryPolicy)
        {
            _executableProcess = executableProcess;
            _retryPolicy = retryPolicy;
        }

        public bool Run(IRunContext context, RunFinishedDelegate onExitCallback)
        {
            try
            {
                return _retryPolicy.Execute(() =>
                {
                    try
                    {
                        return RunProcess(context, onExitCallback);
                    }
                    catch (Exception ex)
                    {
                        // The match is on the exact runtime type, so exceptions derived from these
                        // two are rethrown to the retry policy.
                        if (!new[] { typeof(System.IO.FileNotFoundException), typeof(System.IO.DirectoryNotFoundException) }.Contains(ex.GetType()))
                        {
                            throw;
                        }

                        Logger.Warn($"Failed to run {context.File}. {ex.Message}");
                        onExitCallback(DefaultFailedExitCode, false);

                        return false;
                    }
                }, 3, TimeSpan.FromSeconds(5), (ex, attempt) =>
                {
                    Logger.Debug($"Error starting process: {ex}, attempt {attempt} of {3}");
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Failed to start process: {context.File}");
                onExitCallback(DefaultFailedExitCode, false);
                return false;
            }
        }

        public void Cancel()
        {
            _executableProcess.Kill();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _executableProcess.Dispose();
        }

        protected virtual bool RunProcess(IRunContext context, RunFinishedDelegate onExitCallback)
        {
            _executableProcess.Start(
                context.File.FullName,
                context.Arguments,
                context.EnvironmentVariables,
                (exitCode) =>
                {
                    onExitCallback?.Invoke(exitCode, true);
                });

            // True only means that Start returned; the exit code arrives later through the
            // callback, with restarting allowed.
            return true;
        }
    }
}
