/*
 * Checks, on the UI thread, that the length overlay's context-menu settings drive both the overlay
 * window and the shared finder. The editor tree is published with element 11 selected, which the
 * overlay shows as 10.00 m. The overlay is wired to an immediate synchronization context, a finder
 * and an invoker. Settings are switched through Set, and the invoker is refreshed first with the
 * editor focused and then after the tree is republished without its focus attribute. Every setting
 * is read before the test and written back afterwards.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions;
using Xunit;
using static ZusiCLIProject.Tests.EditorExtensions.EditorTrees;

namespace ZusiCLIProject.Tests.EditorExtensions
{
    public class LaengeOverlayTests
    {
        [Fact]
        public void Settings_FollowTheEditorsFocusAndReachTheFinder()
        {
            UiThread.Run(() =>
            {
                using (var trees = new EditorTrees())
                {
                    string focused = MainWindow(Title, "", "Element Nr. 11");
                    trees.Publish(Self, focused);
                    var finder = new EditorFindAndInvoke();
                    var invoke = new EditorInvoke(Self, new ImmediateContext());
                    var overlay = new LaengeOverlay() { SynchronizationContext = new ImmediateContext(), ContextMenueOptions = finder, EditorInvoke = invoke };
                    var settings = new[] { "menuTopMost", "menuAutoTopMost", "menuAutoHide", "menuAutoCopy", "menuAutoBeep" };
                    // Ticked reads each menu item's check state, so the finally block can put back
                    // exactly the values that were set before the test.
                    bool[] before = Array.ConvertAll(settings, n => Ticked(overlay, n));
                    try
                    {
                        overlay.Show();
                        Set(overlay, "menuTopMost", false);
                        Set(overlay, "menuAutoTopMost", true);
                        Set(overlay, "menuAutoHide", true);
                        Set(overlay, "menuAutoBeep", true);
                        Set(overlay, "menuAutoCopy", true);
                        Assert.True(finder.AutoHide);
                        Assert.True(finder.BeepDebugging);

                        // Refreshing against the focused tree shows the length, copies it to the
                        // clipboard because auto-copy is on, and raises the window because
                        // auto-top-most is on, even though top-most itself was switched off.
                        invoke.Refresh(true);
                        Assert.Equal("10.00 m", overlay.Controls[0].Text);
                        Assert.Equal("10.00 m", Clipboard.GetText());
                        Assert.True(overlay.TopMost);
                        Assert.True(overlay.Visible);

                        // Removing the Focused attribute makes the editor unfocused; with
                        // auto-hide and auto-top-most on, the next refresh hides the overlay and
                        // drops top-most.
                        trees.Publish(Self, focused.Replace(" Focused=\"true\"", ""));
                        invoke.Refresh(false);
                        Assert.False(overlay.TopMost);
                        Assert.False(overlay.Visible);

                        // Turning auto-hide off shows the overlay again at once, without another
                        // refresh, and the changed beep and hide settings reach the finder as
                        // well.
                        Set(overlay, "menuAutoHide", false);
                        Set(overlay, "menuTopMost", true);
                        Set(overlay, "menuAutoBeep", false);
                        Assert.True(overlay.Visible);
                        Assert.True(overlay.TopMost);
                        Assert.False(finder.AutoHide);
                        Assert.False(finder.BeepDebugging);
                    }
                    finally
                    {
                        for (int i = 0; i < settings.Length; i++) Set(overlay, settings[i], before[i]);
                        overlay.Close();
                    }
                }
            });
        }
    }
}
