/*
 * Starts a verified executable in a given user session, with a dedicated background thread acting
 * as its debugger. Each launch shares one DebuggerThreadContext between the calling thread and
 * that debugger thread. The caller waits on the context's ready event until the process has
 * started or failed to start; the debugger thread then handles debug events until told to stop.
 * When debuggerMonitor raises DebuggerAttached, all debugged processes are released, and Dispose
 * aborts the debugger threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(ISystrayLauncher))]
    public class SystrayLauncher : ISystrayLauncher, IDisposable
    {
        /// <summary>
        /// Holds contexts only for processes that actually started; failed launches are not kept.
        /// </summary>
        private readonly List<DebuggerThreadContext> debuggerThreadContexts = new List<DebuggerThreadContext>();
        private readonly IAssemblyLoadVerifier assemblyLoadVerifier;
        private readonly IProcessStarter processStarter;

        private bool disposed = false;
        
        [ImportingConstructor]
        internal SystrayLauncher(IProcessStarter processStarter, IDebuggerMonitor debuggerMonitor, IAssemblyLoadVerifier assemblyLoadVerifier)
        {
            this.assemblyLoadVerifier = assemblyLoadVerifier;
            this.processStarter = processStarter;
            debuggerMonitor.DebuggerAttached += OnDebuggerAttached;
        }        

        public IProcess LaunchInUserSession(string path, string commandLineArguments, int sessionId)
        {
            // Nothing is started unless the verifier accepts the file; in that case the caller
            // gets an exception rather than null.
            if (!assemblyLoadVerifier.IsVerifiedFile(path))
            {
                throw new Exception("Signature verification failed for " + path);
            }

            return StartProcessAndDebuggerThread(path, commandLineArguments, sessionId);
        }

        private IProcess StartProcessAndDebuggerThread(string path, string commandLineArguments, int sessionId)
        {
            var context = new DebuggerThreadContext
            {
                DebugProcess = true,
                Path = path,
                CommandLineArguments = commandLineArguments,
                SessionId = sessionId,
                ThreadIsReadyEvent = new AutoResetEvent(false),
                DebuggerThread = new Thread(DebuggerThreadProc) { IsBackground = true },
            };
            
            context.DebuggerThread.Start(context);
            // Blocks until the debugger thread has either failed to start the process or turned
            // off kill-on-exit; StartedProcess is read only after this wait.
            context.ThreadIsReadyEvent.WaitOne();
            if (context.StartedProcess != null)
            {
                debuggerThreadContexts.Add(context);
            }
            // Null when the process could not be started.
            return context.StartedProcess;
        }

        private void DebuggerThreadProc(object param)
        {
            var context = param as DebuggerThreadContext;
            if (context == null)
            {
                return;
            }

            // The process is started on this thread, and the same thread handles its debug events
            // below.
            context.StartedProcess = processStarter.DebugInUserSession(context.Path, context.CommandLineArguments, context.SessionId);
            if (context.StartedProcess == null)
            {
                context.ThreadIsReadyEvent.Set();
                return;
            }

            var processId = context.StartedProcess.Id;

            // the systray application should run if the debugging thread is exited (... or even if the service is shut down!)
            ProcessUtils.DebugSetProcessKillOnExit(false);
            // Released only after kill-on-exit is off, so the caller never receives a process that
            // would end along with this thread.
            context.ThreadIsReadyEvent.Set();

            // Leaves the loop when HandleDebugEvents returns false or another thread clears
            // DebugProcess; debugging of the process is then stopped so that the process keeps
            // running.
            while (context.DebugProcess)
            {
                if (!ProcessUtils.HandleDebugEvents())
                {
                    context.DebugProcess = false;
                }
            }
            ProcessUtils.DebugActiveProcessStop(processId);
        }

        private void OnDebuggerAttached(object sender, EventArgs eventArgs)
        {
            DetachFromAllDebuggingProcesses();
        }

        private void DetachFromAllDebuggingProcesses()
        {
            foreach (var context in debuggerThreadContexts)
            {
                context.DebugProcess = false;
                // Clearing the flag is seen only after the loop's next debug event; breaking into
                // the process gives the loop an event to return from, after which it sees the
                // cleared flag and detaches.
                ProcessUtils.DebugBreakProcess(context.StartedProcess.Handle);
            }
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // After the first call, later calls do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    TerminateAllDebuggingThreads(debuggerThreadContexts);
                    debuggerThreadContexts.Clear();
                }
                disposed = true;
            }
        }

        private void TerminateAllDebuggingThreads(IEnumerable<DebuggerThreadContext> contexts)
        {
            foreach (var context in contexts)
            {
                try
                {
                    // Abort followed by Join waits for each thread to end; the two exceptions
                    // caught below are ignored so that a problem with one thread does not stop the
                    // rest from being handled.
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

        /// <summary>
        /// State handed to the debugger thread and written by both threads; the ready event makes
        /// sure StartedProcess is written before the caller reads it.
        /// </summary>
        private class DebuggerThreadContext
        {
            public bool DebugProcess { get; set; }
            public string Path { get; set; }
            public string CommandLineArguments { get; set; }
            public int SessionId { get; set; }
            public AutoResetEvent ThreadIsReadyEvent { get; set; }
            public IProcess StartedProcess { get; set; }
            public Thread DebuggerThread { get; set; }
        }
        #endregion
    }
}
