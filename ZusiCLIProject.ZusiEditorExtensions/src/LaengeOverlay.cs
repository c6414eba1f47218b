using System;
using System.Threading;
using System.Windows.Forms;
using ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions.Properties;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions
{
    /// <summary>
    /// Small window beside one editor that shows the summed straight length of the selected track
    /// elements. Its context menu switches the settings and ends the program.
    /// </summary>
    public partial class LaengeOverlay : Form
    {
        private EditorInvoke editorInvoke;

        public LaengeOverlay()
        {
            InitializeComponent();
            ShowSettings();
            TopMost = Settings.Default.TopMost;
        }

        private void ShowSettings()
        {
            menuTopMost.Checked = Settings.Default.TopMost;
            menuAutoTopMost.Checked = Settings.Default.AutoTopMost;
            menuAutoHide.Checked = Settings.Default.AutoHide;
            menuAutoCopy.Checked = Settings.Default.AutoCopy;
            menuAutoBeep.Checked = Settings.Default.AutoBeep;
        }

        public SynchronizationContext SynchronizationContext { get; set; }

        /// <summary>
        /// The finder whose options the menu changes and which the end item stops.
        /// </summary>
        public EditorFindAndInvoke ContextMenueOptions { get; set; }

        public EditorInvoke EditorInvoke
        {
            get { return editorInvoke; }
            set
            {
                if (editorInvoke != null)
                {
                    editorInvoke.SelectedLaengeEvent -= EditorInvoke_SelectedLaengeEvent;
                    editorInvoke.IsFocusedChanged -= EditorInvoke_IsFocusedChanged;
                }
                editorInvoke = value;
                if (editorInvoke != null)
                {
                    editorInvoke.SelectedLaengeEvent += EditorInvoke_SelectedLaengeEvent;
                    editorInvoke.IsFocusedChanged += EditorInvoke_IsFocusedChanged;
                    if (editorInvoke.Interface.Process != null)
                    {
                        // The overlay belongs to its editor and closes when the editor exits.
                        editorInvoke.Interface.Process.EnableRaisingEvents = true;
                        editorInvoke.Interface.Process.Exited += (o, e) => SynchronizationContext.Post(state => Close(), null);
                    }
                }
            }
        }

        /// <summary>
        /// Posted to the UI thread by EditorInvoke.
        /// </summary>
        private void EditorInvoke_SelectedLaengeEvent(object sender, EventArgs e)
        {
            lblLaenge.Text = string.Format("{0:0.00} m", editorInvoke.SelectedLaenge);
            if (Settings.Default.AutoCopy)
                Clipboard.SetText(lblLaenge.Text);
        }

        /// <summary>
        /// Raised on the refresh thread, so the form is changed through the SynchronizationContext.
        /// </summary>
        private void EditorInvoke_IsFocusedChanged(object sender, EventArgs e)
        {
            SynchronizationContext.Post(state => ApplyFocus(), null);
        }

        private void ApplyFocus()
        {
            bool editorFocused = editorInvoke != null && editorInvoke.IsFocused;
            TopMost = Settings.Default.TopMost || (Settings.Default.AutoTopMost && editorFocused);
            if (Settings.Default.AutoHide)
                Visible = editorFocused;
            else if (!Visible)
                Show();
        }

        /// <summary>
        /// Writes only the clicked item's setting, so switches made in other overlays stay, and
        /// then lets every overlay of the finder show and apply the settings.
        /// </summary>
        private void menuSetting_Click(object sender, EventArgs e)
        {
            if (sender == menuTopMost) Settings.Default.TopMost = menuTopMost.Checked;
            else if (sender == menuAutoTopMost) Settings.Default.AutoTopMost = menuAutoTopMost.Checked;
            else if (sender == menuAutoHide) Settings.Default.AutoHide = menuAutoHide.Checked;
            else if (sender == menuAutoCopy) Settings.Default.AutoCopy = menuAutoCopy.Checked;
            else if (sender == menuAutoBeep) Settings.Default.AutoBeep = menuAutoBeep.Checked;
            Settings.Default.Save();
            ApplyFocus();
            if (ContextMenueOptions == null) return;
            ContextMenueOptions.AutoHide = Settings.Default.AutoHide;
            ContextMenueOptions.BeepDebugging = Settings.Default.AutoBeep;
            foreach (var process in ContextMenueOptions.Processes)
            {
                LaengeOverlay overlay = process.LaengeOverlay;
                // Overlays of editors that have exited are closed already.
                if (overlay == null || overlay == this || overlay.IsDisposed) continue;
                overlay.ShowSettings();
                overlay.ApplyFocus();
            }
        }

        private void menuBeenden_Click(object sender, EventArgs e)
        {
            // StopAndWait blocks until every refresh thread has ended, so it runs off the UI thread.
            EditorFindAndInvoke finder = ContextMenueOptions;
            if (finder != null)
                ThreadPool.QueueUserWorkItem(state => finder.StopAndWait(true));
        }
    }
}
