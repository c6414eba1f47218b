/*
 * Tests the two helper forms, BefehlsIdErmittlen and SignalBeschriftung, that EditorInvoke opens
 * over a dialog window in the published tree. Every test that uses a form runs inside
 * UiThread.Run, so the form lives on the shared Windows Forms thread. A test publishes the main
 * window with a dialog and calls Refresh(true) so the form opens and can be found in
 * Application.OpenForms. It then clicks the form's buttons, calls Refresh(false) and reads the
 * tree file back for the Value, Selected and Invoked attributes. Publishing the tree without the
 * dialog makes the next Refresh close the form. The last test calls the static label-file methods
 * directly, with no form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions;
using Xunit;
using static ZusiCLIProject.Tests.EditorExtensions.EditorTrees;

namespace ZusiCLIProject.Tests.EditorExtensions
{
    /// <summary>
    /// The helper forms that open over the editor's command-code dialog and signal assistant, driven
    /// through EditorInvoke as the program does it. The editor is this test process.
    /// </summary>
    public class HelperFormTests
    {
        /// <summary>
        /// This is the path below the data directory where PrepareOwnFile writes the signal file
        /// and UnPrepareOwnFile removes it.
        /// </summary>
        private const string SignalFile = @"Signals\Deutschland\Signalbeschriftung\Sigbeschr_Buchstabe.signal.xml";

        /// <summary>
        /// Returns null when no such form is open and throws when two undisposed ones are. That is
        /// why every test disposes its form in finally, so no stray form breaks a later test on the
        /// shared thread.
        /// </summary>
        private static T Open<T>() where T : Form => Application.OpenForms.OfType<T>().SingleOrDefault(f => !f.IsDisposed);

        /// <summary>
        /// Searches nested controls by name; a missing button makes the [0] index throw.
        /// </summary>
        private static void Click(Form form, string button) => ((Button)form.Controls.Find(button, true)[0]).PerformClick();

        /// <summary>
        /// Builds a command-code dialog at (10,20) whose edit field's Name carries the id text,
        /// with a Test and an OK button.
        /// </summary>
        internal static string BefehlsDialog(string id) =>
            "<Window ClassName=\"TFormBefehlscodeAbfragen\" X=\"10\" Y=\"20\" Width=\"600\" Height=\"380\" Handle=\"7\">"
            + "<Element ClassName=\"TLabeledEditCH\" Name=\"" + id + "\"/><Element ClassName=\"TButton\" Name=\"Test\"/><Element ClassName=\"TButton\" Name=\"OK\"/></Window>";

        /// <summary>
        /// Builds one signal-assistant step: a radio group named after group, with a button per
        /// option, plus Ende and Weiter. A different handle lets a test publish the next step as a
        /// new window.
        /// </summary>
        internal static string Assistent(int handle, string group, params string[] options) =>
            "<Window ClassName=\"TFormSignalassistent\" X=\"10\" Y=\"20\" Width=\"440\" Height=\"260\" Handle=\"" + handle + "\"><Element ClassName=\"TPanel\">"
            + "<Element ClassName=\"TPanel\"><Element ClassName=\"TRadioGroup\" Name=\"" + group + "\">"
            + string.Concat(options.Select(o => "<Element ClassName=\"TGroupButton\" Name=\"" + o + "\"/>"))
            + "</Element></Element><Element ClassName=\"TButton\" Name=\"Ende\"/><Element ClassName=\"TButton\" Name=\"Weiter\"/></Element></Window>";

        [Fact]
        public void BefehlsId_OpensWithTheDialogsIdAndWritesTheChosenIdBack()
        {
            UiThread.Run(() =>
            {
                using (var trees = new EditorTrees())
                {
                    trees.Publish(Self, MainWindow(Title, BefehlsDialog("1A2")));
                    var invoke = new EditorInvoke(Self, new ImmediateContext());
                    invoke.Refresh(true);
                    BefehlsIdErmittlen form = Open<BefehlsIdErmittlen>();
                    try
                    {
                        // The dialog's text "1A2" is read as hexadecimal, giving 0x1A2.
                        Assert.Equal(0x1A2, form.CurrentTextInputId);
                        // The form takes the dialog's X and Y.
                        Assert.Equal(new System.Drawing.Point(10, 20), form.Location);

                        form.CurrentTextInputId = 0x10203;
                        Click(form, "btnClose");
                        invoke.Refresh(false);
                        // Closing with btnClose writes the id back in hexadecimal without a
                        // prefix, so 0x10203 becomes "10203". It invokes OK but not Test.
                        Assert.Contains("Name=\"1A2\" Value=\"10203\"", trees.Read(Self));
                        Assert.Matches("Name=\"OK\" Invoked=\"1\"", trees.Read(Self));
                        Assert.DoesNotMatch("Name=\"Test\" Invoked", trees.Read(Self));

                        Click(form, "btnCloseTest");
                        invoke.Refresh(false);
                        Assert.Matches("Name=\"Test\" Invoked=\"1\"", trees.Read(Self));

                        // Once the dialog is gone from the tree, the next Refresh disposes the
                        // form.
                        trees.Publish(Self, MainWindow(Title));
                        invoke.Refresh(false);
                        Assert.True(form.IsDisposed);
                    }
                    finally
                    {
                        form?.Dispose();
                    }
                }
            });
        }

        [Fact]
        public void BefehlsId_RadioButtonsAndHexTextFollowEachOtherOnBothTabs()
        {
            UiThread.Run(() =>
            {
                using (var form = new BefehlsIdErmittlen())
                {
                    form.Show();
                    // For each id, setting it as text must check radio buttons that give the same
                    // id back.
                    foreach (int id in new[] { 0x101, 0x10203, 0x4000507, 0x5010E12, 0x601, 0xB01, 0xC01, 0xD05 })
                    {
                        form.CurrentTextInputId = id;
                        Assert.Equal(id, form.CurrentRadioButtonId);
                    }
                    var text = (TextBox)form.Controls.Find("txtResult", true)[0];
                    text.Text = "10A11";
                    Assert.Equal(0x10A11, form.CurrentRadioButtonId);
                    ((RadioButton)form.Controls.Find("radioButton1a3", true)[0]).Checked = true;
                    // Checking radioButton1a3 above rewrites only part of the text, so 10A11
                    // becomes 10A12.
                    Assert.Equal("10A12", text.Text);
                    // Text that is not hexadecimal leaves the radio buttons, and so the id, as
                    // they were.
                    text.Text = "kein hex";
                    Assert.Equal(0x10A12, form.CurrentRadioButtonId);

                    var tabs = (TabControl)form.Controls.Find("tabControl1", true)[0];
                    // On the second tab radioButton5a2 writes 1000, and typing F00 in turn checks
                    // radioButton5a1, giving 0xF00.
                    tabs.SelectedIndex = 1;
                    ((RadioButton)form.Controls.Find("radioButton5a2", true)[0]).Checked = true;
                    Assert.Equal("1000", text.Text);
                    text.Text = "F00";
                    Assert.True(((RadioButton)form.Controls.Find("radioButton5a1", true)[0]).Checked);
                    Assert.Equal(0xF00, form.CurrentRadioButtonId);
                }
            });
        }

        [Fact]
        public void SignalBeschriftung_OpensWithTheSelectedSignalAndDrivesTheAssistantStepByStep()
        {
            UiThread.Run(() =>
            {
                using (var trees = new EditorTrees())
                {
                    // The assistant asks for "Tafelausführung". Element 12's signal in the normal
                    // direction is AB12, and its signal in the other direction has an empty name.
                    trees.Publish(Self, MainWindow(Title, Assistent(100, "Tafelausführung", "Kennbuchstabe", "Kennbuchstabe + 2-stellige Gleisnummer"), "Element Nr. 12"));
                    var invoke = new EditorInvoke(Self, new ImmediateContext());
                    invoke.Refresh(true);
                    SignalBeschriftung form = Open<SignalBeschriftung>();
                    try
                    {
                        Assert.Equal("AB12", form.NameAuswahl);
                        // The path is the route's folder, \Routes\Test, with Signalbeschriftung
                        // appended.
                        Assert.Equal(@"\Routes\Test\Signalbeschriftung", form.PfadAuswahl);
                        form.UseGenerateOwnFile = false;
                        form.NameAuswahl = "A12";
                        // With no own file, A12 becomes the longer option of the first step,
                        // followed by one choice per character: A, 1 and 2.
                        Assert.Equal(new[] { "Kennbuchstabe + 2-stellige Gleisnummer", "A", "1", "2" }, form.AssistentAuswahl);

                        Click(form, "btnWeiter");
                        // After the click and a Refresh, the first queued choice is selected in
                        // the tree, Weiter is invoked and that choice leaves the queue.
                        invoke.Refresh(false);
                        Assert.Contains("Name=\"Kennbuchstabe + 2-stellige Gleisnummer\" Selected=\"true\"", trees.Read(Self));
                        Assert.Contains("Name=\"Weiter\" Invoked=\"1\"", trees.Read(Self));
                        Assert.Equal(new[] { "A", "1", "2" }, form.AssistentAuswahl);

                        // While the same step, handle 100, is still published, a further Refresh
                        // chooses nothing.
                        invoke.Refresh(false);
                        Assert.Equal(3, form.AssistentAuswahl.Length);
                        // The next step is published as window 101, and Refresh then selects A
                        // there and drops it from the queue.
                        trees.Publish(Self, MainWindow(Title, Assistent(101, "Kennbuchstabe", "A", "B"), "Element Nr. 12"));
                        invoke.Refresh(false);
                        Assert.Contains("Name=\"A\" Selected=\"true\"", trees.Read(Self));
                        Assert.Equal(new[] { "1", "2" }, form.AssistentAuswahl);

                        // After btnEnde and a Refresh, Ende has been invoked and the form is
                        // disposed.
                        Click(form, "btnEnde");
                        invoke.Refresh(false);
                        Assert.Contains("Name=\"Ende\" Invoked=\"1\"", trees.Read(Self));
                        Assert.True(form.IsDisposed);
                    }
                    finally
                    {
                        form?.Dispose();
                    }
                }
            });
        }

        /// <summary>
        /// Writes the templates that own-file generation reads. These are a signal file pointing at
        /// the Gross level and a lod1 scene whose single subset has MeshV 4 and MeshI 6. The Mittel
        /// and Klein levels both point at the Gross lod1.
        /// </summary>
        private static void WriteTemplates(TestFiles files)
        {
            const string dir = @"Signals\Deutschland\Signalbeschriftung\Beschriftungen\";
            files.Write(dir + "Sigbeschr-0.signal.xml", "<Zusi><Info DateiTyp=\"Signal\"></Info><Signal><Datei Dateiname=\"" + dir + "Gross\\Sigbeschr_0.lod.ls3\"/></Signal></Zusi>");
            files.Write(dir + @"Gross\Sigbeschr_0.lod1.ls3", "<Zusi><Info></Info><Landschaft><SubSet MeshV=\"4\" MeshI=\"6\"><Datei Dateiname=\"Sigbeschr_0.lod1.lsb\"/></SubSet></Landschaft></Zusi>");
            files.Write(dir + @"Gross\Sigbeschr_0.lod.ls3", "<Zusi><Info></Info><Landschaft><lod Datei=\"Sigbeschr_0.lod1.ls3\"/></Landschaft></Zusi>");
            files.Write(dir + @"Mittel\Sigbeschr_0-mittel.lod.ls3", "<Zusi><Info></Info><Landschaft><lod Datei=\"" + dir + "Gross\\Sigbeschr_0.lod1.ls3\"/></Landschaft></Zusi>");
            files.Write(dir + @"Klein\Sigbeschr_0-klein.lod.ls3", "<Zusi><Info></Info><Landschaft><lod Datei=\"" + dir + "Gross\\Sigbeschr_0.lod1.ls3\"/></Landschaft></Zusi>");
        }

        [Fact]
        public void SignalBeschriftung_WritesItsOwnLabelFilesAndRemovesTheSignalFileOnClose()
        {
            UiThread.Run(() =>
            {
                using (var trees = new EditorTrees())
                {
                    WriteTemplates(trees.Files);
                    trees.Publish(Self, MainWindow(Title, Assistent(100, "Bezeichnung", "Kennbuchstabe", "Signalnummer 1-stellig"), "Element Nr. 12"));
                    var invoke = new EditorInvoke(Self, new ImmediateContext());
                    invoke.Refresh(true);
                    SignalBeschriftung form = Open<SignalBeschriftung>();
                    try
                    {
                        form.UseGenerateOwnFile = true;
                        form.GenerateOwnFileSize = 2;
                        form.NameAuswahl = "12a";
                        // The name 12a gives the pattern 12^(a).
                        Assert.Equal("12^(a)", form.GenerateOwnFilePattern);
                        // With an own file, the assistant only needs Kennbuchstabe.
                        Assert.Equal(new[] { "Kennbuchstabe" }, form.AssistentAuswahl);

                        Click(form, "btnWeiter");
                        string basis = Path.Combine(trees.Files.Dir, "Routes", "Test", "Signalbeschriftung");
                        string lod1 = File.ReadAllText(Path.Combine(basis, "TextBasis", "12_SupLower_a.lod1.ls3"));
                        int meshV = int.Parse(Regex.Match(lod1, "MeshV =\"(\\d+)\"").Groups[1].Value);
                        int meshI = int.Parse(Regex.Match(lod1, "MeshI =\"(\\d+)\"").Groups[1].Value);
                        Assert.Equal(12, meshV);
                        // 12 and 18 are three times the template's MeshV of 4 and MeshI of 6.
                        Assert.Equal(18, meshI);
                        // The binary file holds 40 bytes per vertex and 2 per index: 12 × 40 + 18
                        // × 2 = 516 bytes.
                        Assert.Equal(meshV * 40 + meshI * 2, new FileInfo(Path.Combine(basis, "TextBasis", "12_SupLower_a.lod1.lsb")).Length);
                        Assert.Contains("AutorName=\"Tool-generiert\"", lod1);
                        Assert.Contains(@"Routes\Test\Signalbeschriftung\TextBasis\12_SupLower_a.lod1.ls3", File.ReadAllText(Path.Combine(basis, "TextGross", "12_SupLower_a.lod.ls3")));
                        Assert.True(File.Exists(Path.Combine(basis, "TextKlein", "12_SupLower_a.lod.ls3")));
                        // The signal file lies under the data directory's Signals folder, not
                        // under the route; backslashes become slashes to build the path.
                        string signal = File.ReadAllText(trees.Files.Dir + "/" + SignalFile.Replace('\\', '/'));
                        // Size 2 makes the signal refer to the TextMittel level; the last test
                        // shows that 1 gives TextKlein and 3 gives TextGross.
                        Assert.Contains(@"Dateiname=""Routes\Test\Signalbeschriftung\TextMittel\12_SupLower_a.lod.ls3""", signal);
                        // This author entry marks the file as the tool's own. The last test shows
                        // that without it the file is neither replaced nor removed.
                        Assert.Contains("<AutorEintrag AutorID=\"-1\" AutorName=\"Tool-generiert\"/>", signal);

                        invoke.Refresh(false);
                        Assert.Contains("Name=\"Kennbuchstabe\" Selected=\"true\"", trees.Read(Self));
                        // Kennbuchstabe was the only choice, so the queue is empty after this
                        // Refresh.
                        Assert.Empty(form.AssistentAuswahl);
                        trees.Publish(Self, MainWindow(Title, "", "Element Nr. 12"));
                        invoke.Refresh(false);
                        Assert.True(form.IsDisposed);
                        // Closing the form removes the signal file it wrote.
                        Assert.False(File.Exists(trees.Files.Dir + "/" + SignalFile.Replace('\\', '/')));
                    }
                    finally
                    {
                        form?.Dispose();
                    }
                }
            });
        }

        [Fact]
        public void OwnSignalFile_IsNeitherReplacedNorRemovedWithoutTheToolsAuthorEntry()
        {
            using (var files = new TestFiles())
            {
                WriteTemplates(files);
                string foreign = files.Write(SignalFile, "<Zusi><Info><AutorEintrag AutorName=\"Jemand\"/></Info></Zusi>");
                // The signal file carries another author's entry, so both calls throw IOException
                // and leave its content as it was.
                Assert.Throws<IOException>(() => SignalBeschriftung.PrepareOwnFile("A", 3, @"\Eigene"));
                Assert.Throws<IOException>(() => SignalBeschriftung.UnPrepareOwnFile("A"));
                Assert.Contains("Jemand", File.ReadAllText(foreign));

                File.Delete(foreign);
                SignalBeschriftung.PrepareOwnFile("A", 1, @"\Eigene");
                // The leading backslash of \Eigene is dropped in the written path, and size 1
                // refers to TextKlein.
                Assert.Contains(@"Eigene\TextKlein\A.lod.ls3", File.ReadAllText(foreign));
                SignalBeschriftung.PrepareOwnFile("B", 3, @"\Eigene");
                // The tool's own file is replaced, now referring to TextGross for size 3.
                Assert.Contains(@"Eigene\TextGross\B.lod.ls3", File.ReadAllText(foreign));
                SignalBeschriftung.UnPrepareOwnFile("B");
                // UnPrepareOwnFile removes the file the tool wrote.
                Assert.False(File.Exists(foreign));
            }
        }
    }
}
