/*
 * Starts a systray executable in the logged-on user's session. It holds a file lock while it
 * checks the file's Dalrotia Authenticode signature and starts the process. On Windows XP or lower
 * it starts the process as the current user. On later systems it starts the process under
 * debugging from a dedicated background thread, which handles debug events until told to stop or
 * until handling fails, then detaches. Contexts of debugged processes that started are kept in a
 * list. When the debugger monitor reports an attached debugger, each tracked process is released;
 * Dispose aborts all debugger threads.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading;

    using Dalrotia.OE.CertificateTools;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    [Export(typeof(ISystrayLauncher))]
    public class SystrayLauncher : ISystrayLauncher, IDisposable
    {
        /// <summary>
        /// Shared between the launching thread and its debugger thread. The launcher fills in the
        /// inputs; the thread writes StartedProcess and signals ThreadIsReadyEvent; DebugProcess is
        /// cleared from outside to end the thread's loop.
        /// </summary>
        private class DebuggerThreadContext
        {
            public bool DebugProcess { get; set; }

            public string Path { get; set; }

            public string CommandLineArguments { get; set; }

            public AutoResetEvent ThreadIsReadyEvent { get; set; }

            public IProcess StartedProcess { get; set; }

            public Thread DebuggerThread { get; set; }
        }

        private readonly IAuthenticodeVerifier authenticodeVerifier;

        private readonly IProcessStarter processStarter;

        private readonly List<DebuggerThreadContext> debuggerThreadContexts = new List<DebuggerThreadContext>();

        private bool disposed;

        /// <summary>
        /// MEF uses this constructor, which supplies a concrete AuthenticodeVerifier; the other
        /// overload accepts any verifier.
        /// </summary>
        [ImportingConstructor]
        internal SystrayLauncher(IProcessStarter processStarter, IDebuggerMonitor debuggerMonitor)
            : this(new AuthenticodeVerifier(), processStarter, debuggerMonitor)
        {
        }

        internal SystrayLauncher(IAuthenticodeVerifier authenticodeVerifier, IProcessStarter processStarter, IDebuggerMonitor debuggerMonitor)
        {
            this.authenticodeVerifier = authenticodeVerifier;
            this.processStarter = processStarter;

            // From here on, an attached-debugger event can arrive at any time and walk
            // debuggerThreadContexts.
            debuggerMonitor.DebuggerAttached += this.OnDebuggerAttached;
        }

        private IProcess StartProcessAndDebuggerThread(string path, string commandLineArguments)
        {
            var context = new DebuggerThreadContext
                              {
                                  DebugProcess = true,
                                  Path = path,
                                  CommandLineArguments = commandLineArguments,
                                  ThreadIsReadyEvent = new AutoResetEvent(false),
                                  DebuggerThread = new Thread(this.DebuggerThread) { IsBackground = true }
                              };

            // The process is started from the debugger thread, so the thread that begins debugging
            // is the same one that runs HandleDebugEvents; Windows delivers debug events to that
            // thread.
            context.DebuggerThread.Start(context);

            // ThreadIsReadyEvent is set on both the failure path and the success path, so after
            // this wait StartedProcess holds its final value.
            context.ThreadIsReadyEvent.WaitOne();

            // A failed start is not tracked, so detach and Dispose only see contexts whose process
            // started.
            if (context.StartedProcess != null)
            {
                this.debuggerThreadContexts.Add(context);
            }

            return context.StartedProcess;
        }

        private void DebuggerThread(object param)
        {
            var context = param as DebuggerThreadContext;

            if (context == null)
            {
                return;
            }

            context.StartedProcess = this.processStarter.DebugInUserSession(context.Path, context.CommandLineArguments);

            if (context.StartedProcess == null)
            {
                context.ThreadIsReadyEvent.Set();
                return;
            }

            int processId = context.StartedProcess.Id;

            // With kill-on-exit turned off, the debugged systray keeps running when this debugger
            // thread ends.
            ProcessUtils.DebugSetProcessKillOnExit(false);

            context.ThreadIsReadyEvent.Set();

            // The loop ends when DebugProcess is cleared from another thread or HandleDebugEvents
            // returns false; either way the thread then detaches using the process id saved above.
            while (context.DebugProcess)
            {
                if (!ProcessUtils.HandleDebugEvents())
                {
                    context.DebugProcess = false;
                }
            }

            ProcessUtils.DebugActiveProcessStop(processId);
        }

        public IProcess LaunchInCurrentUserSession(string path, string commandLineArguments)
        {
            IProcess startedProcess;

            // The lock covers both the signature check and the process start, so the file that is
            // started is the one that was checked for as long as the lock holds.
            using (FileLocker.Lock(path))
            {
                if (!this.authenticodeVerifier.VerifyDalrotiaSignature(path))
                {
                    // A failed check throws instead of returning null, so callers get an exception
                    // rather than the null that reports a failed start.
                    throw new Exception("Signature verification failed for " + path);
                }

                startedProcess = this.StartSystrayProcess(path, commandLineArguments);
            }

            return startedProcess;
        }

        private IProcess StartSystrayProcess(string path, string commandLineArguments)
        {
            if (WindowsInfo.IsWinXpOrLower())
            {
                return this.processStarter.StartAsCurrentUser(path, commandLineArguments);
            }

            return this.StartProcessAndDebuggerThread(path, commandLineArguments);
        }

        private void OnDebuggerAttached(object sender, EventArgs eventArgs)
        {
            this.DetachFromAllDebuggingProcesses();
        }

        private void DetachFromAllDebuggingProcesses()
        {
            // Clears each flag and breaks into each process, so each debugger thread can leave its
            // loop and detach. The contexts stay in the list.
            foreach (var context in this.debuggerThreadContexts)
            {
                context.DebugProcess = false;
                ProcessUtils.DebugBreakProcess(context.StartedProcess.Handle);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Debugger threads are aborted and joined one by one before the list is
                    // emptied.
                    this.TerminateAllDebuggingThreads(this.debuggerThreadContexts);
                    this.debuggerThreadContexts.Clear();
                }

                this.disposed = true;
            }
        }

        private void TerminateAllDebuggingThreads(IEnumerable<DebuggerThreadContext> contexts)
        {
            foreach (var context in contexts)
            {
                try
                {
                    // Join waits for each aborted thread to end. A ThreadStateException or
                    // ThreadInterruptedException for one thread is swallowed so the remaining
                    // threads are still terminated.
                    context.DebuggerThread.Abort();
                    context.DebuggerThread.Join();
                }
                catch (ThreadStateException)
                {
                    
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }
    }
}
