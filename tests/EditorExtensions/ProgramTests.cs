/*
 * Runs the program's real entry point against two started editor processes. It checks that one
 * overlay appears per editor with that editor's selected length, that overlays follow republished
 * trees and share their settings, and that an overlay closes when its editor dies. StartEditor
 * launches Zusi3DEditor.exe through mono with output going to a log, then waits for a new tree
 * file named by a process id. It records both process ids so the finally block can kill them. Main
 * is invoked by reflection on a separate UI thread, whose event is set when the message loop
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions;
using Xunit;
using static ZusiCLIProject.Tests.EditorExtensions.EditorTrees;

namespace ZusiCLIProject.Tests.EditorExtensions
{
    public class ProgramTests
    {
        /// <summary>Starts the editor stand-in, its output going to a file, and returns the id of the
        /// process that published the tree.</summary>
        internal static int StartEditor(EditorTrees trees, string name, string tree, List<int> started)
        {
            string treeFile = trees.Files.Write(name + ".xml", tree);
            // Snapshot of the tree files already present, so the editor's publication is
            // recognised as the first *.xml that was not there before.
            var known = Directory.GetFiles(trees.Folder, "*.xml");
            // exec replaces the shell with mono, so editor.Id is the mono process itself and
            // killing it ends the editor.
            var editor = Process.Start(new ProcessStartInfo("sh", "-c 'exec mono \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Zusi3DEditor.exe") + "\" \"" + treeFile + "\" > \"" + treeFile + ".log\" 2>&1'") { UseShellExecute = false });
            started.Add(editor.Id);
            string published = null;
            Assert.True(EditorTrees.WaitFor(() => (published = Directory.GetFiles(trees.Folder, "*.xml").Except(known).FirstOrDefault()) != null, 30));
            // The published file's name without extension is the publishing process's id; it is
            // recorded too, so cleanup kills it even if it differs from the mono id.
            started.Add(int.Parse(Path.GetFileNameWithoutExtension(published)));
            return started.Last();
        }

        internal static void Kill(int pid)
        {
            // The process may already have exited, so every failure is swallowed and cleanup moves
            // on to the next id.
            try { Process.GetProcessById(pid).Kill(); } catch (Exception) { }
        }

        /// <summary>The open overlays of the editors that the tests started; other editors may run beside them.</summary>
        private static LaengeOverlay[] Overlays() => Application.OpenForms.OfType<LaengeOverlay>().Where(f => !f.IsDisposed && File.Exists(Path.Combine(Environment.GetEnvironmentVariable("ZUSI_UIA_DIR"), f.EditorInvoke.Interface.ProcessId + ".xml"))).ToArray();

        [Fact]
        public void Program_ShowsOneOverlayPerEditorWithItsSelectedLengthUntilEnded()
        {
            var started = new List<int>();
            using (var trees = new EditorTrees())
            {
                try
                {
                    // Element 11 shows as 10.00 m and element 10 as 5.00 m (see the republish
                    // below), so editor a with both selected is expected to show 15.00 m and
                    // editor b 10.00 m.
                    StartEditor(trees, "a", MainWindow(Title, "", "Element Nr. 10", "Element Nr. 11"), started);
                    int b = StartEditor(trees, "b", MainWindow(Title, "", "Element Nr. 11"), started);
                    // Program and its Main are not public, so they are reached by name and binding
                    // flags.
                    MethodInfo main = typeof(LaengeOverlay).Assembly.GetType("ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                    ManualResetEvent ended = UiThread.Start(() => main.Invoke(null, null));

                    // The texts are sorted before comparing, so the check does not depend on the
                    // order of the open forms.
                    Assert.True(EditorTrees.WaitFor(() => Overlays().Select(o => o.Controls[0].Text).OrderBy(t => t).SequenceEqual(new[] { "10.00 m", "15.00 m" }), 30));
                    Assert.Equal(new[] { "Zusi Editor Extensions", "Zusi Editor Extensions" }, Overlays().Select(o => o.Text));

                    // Republishing b's tree with only element 10 selected must change its overlay
                    // to 5.00 m while the program keeps running.
                    trees.Publish(b, MainWindow(Title, "", "Element Nr. 10"));
                    Assert.True(EditorTrees.WaitFor(() => Overlays().Any(o => o.Controls[0].Text == "5.00 m"), 10));
                    Assert.All(Overlays(), o => Assert.False(o.ControlBox));
                    // The finder's threads keep no process alive once the program's loop has ended.
                    EditorFindAndInvoke finder = Overlays()[0].ContextMenueOptions;
                    Assert.True(finder.Thread.IsBackground && finder.Processes.All(p => p.Thread.IsBackground));

                    // A setting switched in one overlay keeps the one switched in the other, and both overlays show and apply them.
                    LaengeOverlay overlayB = Overlays().Single(o => o.EditorInvoke.Interface.ProcessId == b), overlayA = Overlays().Single(o => o != overlayB);
                    // b is unfocused first, so that switching auto-hide on afterwards hides only
                    // b's overlay while a, still focused, stays visible.
                    trees.Publish(b, MainWindow(Title, "", "Element Nr. 10").Replace(" Focused=\"true\"", ""));
                    Assert.True(EditorTrees.WaitFor(() => !overlayB.EditorInvoke.IsFocused, 10));
                    // Only overlayA is read, because the assertions below expect both overlays to
                    // hold the same settings.
                    bool copy = Ticked(overlayA, "menuAutoCopy"), hide = Ticked(overlayA, "menuAutoHide");
                    try
                    {
                        Set(overlayB, "menuAutoCopy", true);
                        Set(overlayA, "menuAutoHide", true);
                        Assert.All(new[] { overlayA, overlayB }, o => Assert.True(Ticked(o, "menuAutoCopy") && Ticked(o, "menuAutoHide")));
                        Assert.False(overlayB.Visible);
                        Assert.True(overlayA.Visible);
                    }
                    finally
                    {
                        Set(overlayA, "menuAutoCopy", copy);
                        Set(overlayA, "menuAutoHide", hide);
                    }
                    // After the settings are put back, b's overlay is expected to be visible again
                    // although b is still unfocused.
                    Assert.True(overlayB.Visible);

                    // Killing b must close its overlay and leave a's showing 15.00 m.
                    Kill(b);
                    Assert.True(EditorTrees.WaitFor(() => Overlays().Length == 1, 20));
                    Assert.Equal("15.00 m", Overlays()[0].Controls[0].Text);

                    LaengeOverlay overlay = Overlays()[0];
                    // The click runs on the overlay's UI thread through Invoke; the exit item has
                    // to end Main's loop so that the started thread sets its event.
                    overlay.Invoke((Action)(() => overlay.ContextMenuStrip.Items["menuBeenden"].PerformClick()));
                    Assert.True(ended.WaitOne(TimeSpan.FromSeconds(60)));
                    Assert.Empty(Overlays());
                }
                finally
                {
                    // Kills every recorded id, both mono and publisher, even when an assertion
                    // failed.
                    started.ForEach(Kill);
                }
            }
        }
    }
}
