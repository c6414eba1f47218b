using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions;

namespace ZusiCLIProject.Tests.EditorExtensions
{
    /// <summary>
    /// Window trees published for the UI Automation stand-in in a folder of the test's own, and a
    /// data directory holding the route file that the editor title names.
    /// </summary>
    public sealed class EditorTrees : IDisposable
    {
        public const string Title = "Zusi 3D-Editor [Strecke.st3, Land.ls3]";

        /// <summary>The test process, which publishes trees under its own id to play the editor.</summary>
        public static readonly int Self = Process.GetCurrentProcess().Id;

        private readonly string oldFolder = Environment.GetEnvironmentVariable("ZUSI_UIA_DIR");

        public EditorTrees()
        {
            Files = new TestFiles();
            Folder = Path.Combine(Files.Dir, "uia");
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("ZUSI_UIA_DIR", Folder);
            RouteFile = Files.Write(@"Routes\Test\Strecke.st3", Route(4f));
            Files.Write(@"Routes\Test\Land.ls3", "<Zusi><Landschaft/></Zusi>");
        }

        public TestFiles Files { get; }
        public string Folder { get; }
        public string RouteFile { get; }

        /// <summary>Element 10 runs from (0,0,0) to (3,y,0), element 11 is 10 long, 12 has a signal.</summary>
        public static string Route(float y)
        {
            return "<Zusi><Strecke>"
                + "<StrElement Nr=\"10\"><g X=\"0\" Y=\"0\" Z=\"0\"/><b X=\"3\" Y=\"" + y + "\" Z=\"0\"/></StrElement>"
                + "<StrElement Nr=\"11\"><g X=\"3\" Y=\"4\" Z=\"0\"/><b X=\"3\" Y=\"14\" Z=\"0\"/></StrElement>"
                + "<StrElement Nr=\"12\"><g X=\"0\" Y=\"0\" Z=\"0\"/><b X=\"0\" Y=\"0\" Z=\"1\"/><InfoGegenRichtung><Signal Signalname=\"\"/></InfoGegenRichtung><InfoNormRichtung><Signal Signalname=\"AB12\"/></InfoNormRichtung></StrElement>"
                + "</Strecke></Zusi>";
        }

        public static string MainWindow(string title, string dialogs = "", params string[] selection)
        {
            string items = "";
            foreach (string s in selection) items += "<Element Name=\"" + s + "\"/>";
            return "<Process><Window ClassName=\"TFormMain\" Name=\"" + title + "\" Handle=\"1\" Focused=\"true\"><Element AutomationId=\"TitleBar\" Name=\"" + title + "\"/>"
                + "<Element ClassName=\"TTBXDock\"><Element Name=\"Klicken + Anzeige\"><Element ClassName=\"TTreeViewCheckBox\">" + items + "</Element></Element></Element></Window>"
                + dialogs + "</Process>";
        }

        public void Publish(int processId, string tree)
        {
            string file = Path.Combine(Folder, processId + ".xml");
            File.WriteAllText(file + ".tmp", tree);
            File.Copy(file + ".tmp", file, true);
        }

        public string Read(int processId) => File.ReadAllText(Path.Combine(Folder, processId + ".xml"));

        public static bool Ticked(LaengeOverlay overlay, string item) => ((ToolStripMenuItem)overlay.ContextMenuStrip.Items[item]).Checked;

        /// <summary>Clicks the overlay's menu item, on the overlay's thread, where its tick differs from the value.</summary>
        public static void Set(LaengeOverlay overlay, string item, bool value) =>
            overlay.Invoke((Action)(() => { if (Ticked(overlay, item) != value) overlay.ContextMenuStrip.Items[item].PerformClick(); }));

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return condition();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ZUSI_UIA_DIR", oldFolder);
            Files.Dispose();
        }
    }

    /// <summary>
    /// The one thread that runs every test's forms. Mono's Windows Forms wakes a message loop for
    /// work posted from other threads only on the thread that used Windows Forms first.
    /// </summary>
    public static class UiThread
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static UiThread()
        {
            // The thread gets the queue itself, since it must not wait for this type to be initialised.
            BlockingCollection<Action> queue = work;
            var thread = new Thread(() => { foreach (Action action in queue.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Run(() => { using (var control = new System.Windows.Forms.Control()) control.CreateControl(); });
        }

        /// <summary>Runs the action there and waits for it.</summary>
        public static void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Starts the action there without waiting; the returned event is set when it ends.</summary>
        public static ManualResetEvent Start(Action action)
        {
            var done = new ManualResetEvent(false);
            work.Add(() =>
            {
                try { action(); }
                finally { done.Set(); }
            });
            return done;
        }
    }

    /// <summary>Runs posted work at once on the posting thread.</summary>
    public class ImmediateContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => d(state);
        public override void Send(SendOrPostCallback d, object state) => d(state);
    }
}
