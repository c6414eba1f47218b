/*
 * Checks how EditorInvoke.Refresh turns a published window tree into route data and a summed
 * straight length. Each test publishes a main window through EditorTrees, calls Refresh and reads
 * the results. The title names the route and landscape files, and the tree view lists the selected
 * elements. Publishing again between calls changes what the next Refresh sees. ImmediateContext is
 * passed so that anything EditorInvoke posts to that context runs at once on the test thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions;
using Xunit;
using static ZusiCLIProject.Tests.EditorExtensions.EditorTrees;

namespace ZusiCLIProject.Tests.EditorExtensions
{
    /// <summary>
    /// The editor here is this test process: its window tree is published under its own process id.
    /// </summary>
    public class EditorInvokeTests
    {
        /// <summary>
        /// Returns an EditorInvoke with a handler that counts SelectedLaengeEvent; the returned
        /// delegate reads the count the closure shares. A listener matters, because the second test
        /// shows that no length is computed without one.
        /// </summary>
        private static EditorInvoke Listening(out Func<int> events)
        {
            var invoke = new EditorInvoke(Self, new ImmediateContext());
            int count = 0;
            invoke.SelectedLaengeEvent += (o, e) => count++;
            events = () => count;
            return invoke;
        }

        [Fact]
        public void Refresh_SumsTheStraightLengthOfTheSelectedElementsFromTheRouteFile()
        {
            using (var trees = new EditorTrees())
            {
                trees.Publish(Self, MainWindow(Title, "", "Element Nr. 10", "Gruppe A", "Element Nr. 11"));
                EditorInvoke invoke = Listening(out var events);
                invoke.Refresh(true);
                // Route(4f) puts element 10 from (0,0,0) to (3,4,0), length 5, and element 11 from
                // (3,4,0) to (3,14,0), length 10, so the sum is 15. The "Gruppe A" entry adds
                // nothing.
                Assert.Equal(15.0, invoke.SelectedLaenge, 6);
                Assert.Equal(1, events());
                Assert.Equal(trees.RouteFile, invoke.StreckenDateiFullPath);
                Assert.Equal(@"\Routes\Test\Strecke.st3", invoke.StreckenDateiRelativePath);
                Assert.True(invoke.IsFocused);

                // A pass with an unchanged selection raises no event; only the changed selection
                // below raises the second one.
                invoke.Refresh(false);
                Assert.Equal(1, events());
                trees.Publish(Self, MainWindow(Title, "", "Element Nr. 11"));
                invoke.Refresh(false);
                // Only element 11 is left selected, so the length is 10.
                Assert.Equal(10.0, invoke.SelectedLaenge, 6);
                Assert.Equal(2, events());

                // An element that the loaded route file lacks adds nothing.
                trees.Publish(Self, MainWindow(Title, "", "Element Nr. 10", "Element Nr. 99"));
                invoke.Refresh(false);
                // 5 for element 10 plus nothing for element 99 gives 5.
                Assert.Equal(5.0, invoke.SelectedLaenge, 6);
            }
        }

        [Fact]
        public void Refresh_ComputesNoLengthWithoutAListener()
        {
            using (var trees = new EditorTrees())
            {
                trees.Publish(Self, MainWindow(Title, "", "Element Nr. 11"));
                var invoke = new EditorInvoke(Self, new ImmediateContext());
                invoke.Refresh(true);
                // Without a listener the length stays 0, even though the route file is still read.
                Assert.Equal(0.0, invoke.SelectedLaenge);
                Assert.NotNull(invoke.StreckenDatei);
            }
        }

        [Fact]
        public void Refresh_ReadsTheRouteFileAgainOnTheTenthPassAfterItChanged()
        {
            using (var trees = new EditorTrees())
            {
                trees.Publish(Self, MainWindow(Title, "", "Element Nr. 10"));
                EditorInvoke invoke = Listening(out var events);
                invoke.Refresh(true);
                Assert.Equal(5.0, invoke.SelectedLaenge, 6);

                // Element 10 now ends at (3,8,0), so its length becomes sqrt(3² + 8²) = sqrt(73),
                // about 8.544.
                File.WriteAllText(trees.RouteFile, EditorTrees.Route(8f));
                System.Threading.Thread.Sleep(2000);
                // Passes one to nine still report the old 5; only the tenth pass reads the changed
                // file.
                for (int pass = 1; pass < 10; pass++)
                {
                    invoke.Refresh(true);
                    Assert.Equal(5.0, invoke.SelectedLaenge, 6);
                }
                invoke.Refresh(true);
                Assert.Equal(Math.Sqrt(9 + 64), invoke.SelectedLaenge, 6);
            }
        }

        [Fact]
        public void Refresh_TitleOfAnotherShapeClearsTheFiles()
        {
            using (var trees = new EditorTrees())
            {
                trees.Publish(Self, MainWindow(Title, "", "Element Nr. 10"));
                EditorInvoke invoke = Listening(out var events);
                invoke.Refresh(true);
                Assert.Equal("Land.ls3", invoke.Ls3DateiName);
                Assert.NotNull(invoke.Ls3Datei);

                // A title with a single file name in its brackets, and no comma, clears the route
                // file name and its data.
                trees.Publish(Self, EditorTrees.MainWindow("Zusi 3D-Editor [Strecke.st3]", "", "Element Nr. 10"));
                invoke.Refresh(true);
                Assert.Null(invoke.StreckenDateiName);
                Assert.Null(invoke.StreckenDatei);

                // A route name that does not exist under the data directory is kept as a name, but
                // it gives no full path and a length of 0.
                trees.Publish(Self, EditorTrees.MainWindow("Zusi 3D-Editor [Fehlt.st3, Land.ls3]", "", "Element Nr. 11"));
                invoke.Refresh(true);
                Assert.Equal("Fehlt.st3", invoke.StreckenDateiName);
                Assert.Null(invoke.StreckenDateiFullPath);
                Assert.Equal(0.0, invoke.SelectedLaenge);
            }
        }
    }
}
