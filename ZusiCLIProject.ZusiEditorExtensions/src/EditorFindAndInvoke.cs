/*
 * Finds running processes named EditorName on a background thread and, for each process id not yet
 * tracked, creates a MonitoredProcess, adds it to the list and starts it. It waits MsPerSmallTick
 * between starts and MsPerProcessDetectorTick between scans. Each MonitoredProcess builds an
 * EditorInvoke and a LaengeOverlay through the shared SynchronizationContext, then polls Refresh
 * on its own background thread. It passes true on a cycle's first tick and on every
 * SmallTicksPerBigTick-th one. Both loops stop when their Thread property is cleared, and
 * StopAndWait polls IsRunning until the loop has ended.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;

using System.Windows.Automation;
using System.Windows.Forms;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions
{
    /// <summary>
    /// Discovers running editor processes and binds a MonitoredProcess to each, rescanning every
    /// MsPerProcessDetectorTick milliseconds on a background thread.
    /// </summary>
    public class EditorFindAndInvoke
    {
        public int MsPerSmallTick { get; set; } = 150;
        public int SmallTicksPerBigTick { get; set; } = 100;
        public int MsPerProcessDetectorTick { get; set; } = 30000;
        public string EditorName { get; set; } = "Zusi3DEditor";
        public bool BeepDebugging { get; set; }
        /// <summary>
        /// Captured from the thread that constructs this object; each MonitoredProcess constructor
        /// calls Send on it, so it must be non-null before Start finds an editor.
        /// </summary>
        public System.Threading.SynchronizationContext SynchronizationContext { get; set; } = SynchronizationContext.Current;
        public Thread Thread { get; private set; }

        private List<MonitoredProcess> InternalProcesses { get; set; } = new List<MonitoredProcess>();
        public bool IsRunning { get; private set; }
        public bool AutoHide { get; set; }

        public IEnumerable<MonitoredProcess> Processes { get { return InternalProcesses; } }

        public void Start()
        {
            // Only one scan loop per instance; calling Start while the loop is still alive throws.
            if (IsRunning) { throw new System.InvalidOperationException(); }
            IsRunning = true;
            Thread = new Thread(() =>
            {
                // Stop() clears Thread, so this loop ends after the current sleep; stopping can
                // take up to MsPerProcessDetectorTick (30000 ms by default).
                while (InternalProcesses != null && Thread != null)
                {
                    var zusi3DEditors = new List<Process>(Process.GetProcessesByName(EditorName));
                    // Skips processes whose Id already has a MonitoredProcess, so each editor
                    // process is bound once; entries are never removed from the list here.
                    foreach (var monitoredProcess in Processes) zusi3DEditors.RemoveAll(p1 => p1.Id == monitoredProcess.BoundProcess.Id);
                    foreach (var process in zusi3DEditors)
                    {
                        var monitoredProcess = new MonitoredProcess(this, process);
                        InternalProcesses.Add(monitoredProcess);
                        monitoredProcess.Start();
                        // Spaces out the start of several editors found in the same scan.
                        Thread.Sleep(MsPerSmallTick);
                    }
                    Thread.Sleep(MsPerProcessDetectorTick);
                }
                // Reached only after Stop cleared Thread; StopAndWait waits for this flag.
                IsRunning = false;
            }) { IsBackground = true };
            Thread.Start();
        }

        public void Stop()
        {
            // Only signals the loop, which notices after its current sleep; use StopAndWait to
            // block until it has ended.
            Thread = null;
        }

        public void StopAndWait(bool stopAllChilds)
        {
            Stop();
            while (IsRunning) Thread.Sleep(100);
            if (stopAllChilds)
            {
                // All children are signalled first so they wind down in parallel, then each is
                // waited for in turn.
                foreach (var process in Processes) process.Stop();
                foreach (var process in Processes) process.StopAndWait();
            }
            // Raised on the calling thread, after the scan loop and any children have ended.
            if (StopAndWaitPerformed != null) StopAndWaitPerformed.Invoke(this, new EventArgs());
        }

        public event EventHandler StopAndWaitPerformed;

        public class MonitoredProcess
        {
            public MonitoredProcess(EditorFindAndInvoke parent, Process boundProcess)
            {
                Parent = parent;
                BoundProcess = boundProcess;
                BoundInvoker = new EditorInvoke(BoundProcess, parent.SynchronizationContext);
                // Send blocks until the overlay has been built on the context's thread, so
                // LaengeOverlay is set when the constructor returns.
                Parent.SynchronizationContext.Send(o => RenewLaengeOverlay(), null);
            }

            public void RenewLaengeOverlay()
            {
                // Each call replaces the stored overlay with a new one wired to this process's
                // invoker; with AutoHide it is shown and then hidden at once.
                LaengeOverlay = new LaengeOverlay();
                LaengeOverlay.SynchronizationContext = Parent.SynchronizationContext;
                LaengeOverlay.EditorInvoke = BoundInvoker;
                LaengeOverlay.ContextMenueOptions = Parent;
                LaengeOverlay.Text = "Zusi Editor Extensions";
                LaengeOverlay.Show();
                if (Parent.AutoHide) LaengeOverlay.Hide();
            }

            public EditorFindAndInvoke Parent { get; private set; }
            public Thread Thread { get; private set; }

            public Process BoundProcess { get; private set; }
            public EditorInvoke BoundInvoker { get; private set; }
            public LaengeOverlay LaengeOverlay { get; private set; }
            public bool IsRunning { get; private set; }

            /// <summary>
            /// Set by AwaitBigRefresh from any thread and consumed at the start of the next polling
            /// cycle.
            /// </summary>
            private bool ZeroNext = false;
            public void AwaitBigRefresh()
            {
                ZeroNext = true;
            }

            public void Start()
            {
                if (IsRunning) { throw new System.InvalidOperationException(); }
                IsRunning = true;
                Thread = new Thread(() =>
                {
                    // i counts small ticks; Refresh(true) runs only when i is 0, that is once
                    // every SmallTicksPerBigTick cycles. With 100 and 150 ms that is about every
                    // 15 s.
                    int i = 0;
                    // Ends when Stop clears Thread or when the editor process has exited.
                    while (BoundInvoker != null && Thread != null && !BoundInvoker.Interface.Process.HasExited)
                    {
                        // AwaitBigRefresh makes this cycle a full one.
                        if (ZeroNext) i = 0;
                        ZeroNext = false;
                        try
                        {
                            BoundInvoker.Refresh(i == 0);
                            if (Parent.BeepDebugging) System.Console.Beep(500, 50);
                        }
                        catch (COMException)
                        {
                            // A failed full refresh sets i to -1, so the increment below brings it
                            // back to 0 and the next cycle retries the full refresh; failures on
                            // small ticks are just skipped.
                            if (i == 0) i = -1;
                        }
                        catch (ElementNotAvailableException)
                        {
                            if (i == 0) i = -1;
                        }
                        // With SmallTicksPerBigTick 100, i runs 0, 1, …, 99 and wraps to 0.
                        i = (i + 1) % Parent.SmallTicksPerBigTick;
                        Thread.Sleep(Parent.MsPerSmallTick);
                    }
                    // Runs on both exit paths, after a Stop and after the editor has exited.
                    if (BoundInvoker != null) BoundInvoker.PostCloseWindowCommand();
                    IsRunning = false;
                }) { IsBackground = true };
                Thread.Start();
            }

            public void Stop()
            {
                Thread = null;
            }

            public void StopAndWait()
            {
                Stop();
                while (IsRunning) Thread.Sleep(100);
            }
        }
    }
}
