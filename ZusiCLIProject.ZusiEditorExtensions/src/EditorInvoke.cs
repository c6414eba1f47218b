/*
 * Bridges a running editor process and two helper forms that sit over its dialogs. A periodic or
 * triggered Refresh polls the editor through EditorInterface. It detects when the Befehls-ID
 * dialog or the signal assistant opens or closes and creates or closes the matching form on the
 * SynchronizationContext. It also carries out button presses the forms have queued in the
 * outstanding* fields. From the main window title it finds the open route file and ls3 file, loads
 * both, and watches them so that changes are reloaded after a countdown of scan passes. It also
 * keeps the summed length of the current editor selection and raises events for selection length,
 * focus and each completed refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Forms;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions
{
    /// <summary>
    /// Form event handlers on the synchronization context only set the outstanding* fields, and
    /// file watcher callbacks only set the reload counters; Refresh later reads them and does the
    /// actual editor calls and file loads. Forms are created, changed and closed only inside posted
    /// callbacks.
    /// </summary>
    public class EditorInvoke
    {
        /// <summary>
        /// Last main editor title seen that starts with "Zusi 3D-Editor", or null if none; a change
        /// triggers ZusiStreckendateiLaden.
        /// </summary>
        private string z3dEditWindowBuffer;
        /// <summary>
        /// Watches the loaded ls3 file; replaced or disposed by ClearDateien each time the title
        /// changes.
        /// </summary>
        private FileSystemWatcher ls3Watcher;
        private FileSystemWatcher streckenWatcher;
        private BefehlsIdErmittlen befehlsIdErmittlenForm;
        private SignalBeschriftung signalBeschriftungForm;
        /// <summary>
        /// Befehls-ID number taken from the form when it closes, written to the editor in
        /// hexadecimal on the next Refresh.
        /// </summary>
        private int outstandingBefehlsIdNbr;
        /// <summary>
        /// 0 means nothing pending; 1 applies the number with the plain button action, 2 applies it
        /// with the test flag. Reset to 0 once handled.
        /// </summary>
        private int outstandingBefehlsIdInvoke;
        /// <summary>
        /// 0 means nothing pending, 1 means Ende was chosen in the form, and 2 means the form's
        /// label list is being stepped through with Weiter.
        /// </summary>
        private int outstandingSignalBeschriftungInvoke;
        /// <summary>
        /// Handle of the assistant page last stepped. A step happens only when the current handle
        /// differs, so each page is filled at most once.
        /// </summary>
        private int outstandingSignalBeschriftungHandle;
        /// <summary>
        /// Countdown of scan passes before the route file is read again; 0 means no reload pending.
        /// </summary>
        private int outstandingReloadStreckendatei;
        /// <summary>
        /// Same countdown as outstandingReloadStreckendatei, for the ls3 file.
        /// </summary>
        private int outstandingReloadLs3Datei;
        /// <summary>
        /// Selection seen by the last length computation; null forces the next comparison to start
        /// from an empty selection.
        /// </summary>
        private string[] oldSelection;

        /// <summary>
        /// Both constructors only build the EditorInterface; no polling starts until Refresh is
        /// called.
        /// </summary>
        public EditorInvoke(Process process, SynchronizationContext synchronizationContext)
        {
            Interface = new EditorInterface(process);
            SynchronizationContext = synchronizationContext;
        }

        public EditorInvoke(int processId, SynchronizationContext synchronizationContext)
        {
            Interface = new EditorInterface(processId);
            SynchronizationContext = synchronizationContext;
        }

        public EditorInterface Interface { get; private set; }
        /// <summary>
        /// Context on which forms are created and closed and on which SelectedLaengeEvent is
        /// raised.
        /// </summary>
        public SynchronizationContext SynchronizationContext { get; private set; }

        public event EventHandler SelectedLaengeEvent;
        /// <summary>
        /// Sum of straight element lengths of the current selection; updated only while
        /// SelectedLaengeEvent has a subscriber.
        /// </summary>
        public double SelectedLaenge { get; private set; }
        public event EventHandler RefreshedEvent;
        public bool IsFocused { get; private set; }
        public event EventHandler IsFocusedChanged;

        /// <summary>
        /// Soll regelmäßig aufgerufen werden. Wird entweder von einem internen Systemtimer aufgerufen (UI-Elementen anwesend) oder von direkten Triggern (Invoke-Funktionen)
        /// </summary>
        /// <param name="bigRefresh">false: Refresh wurde anhand von Invoke-Funktionen getriggert; true: anhand vom Systemtimer</param>
        public void Refresh(bool bigRefresh)
        {
            // Outstanding stuff
            if (outstandingBefehlsIdInvoke > 0)
            {
                // The number goes to the editor in hexadecimal, so for example 255 is written as
                // "FF".
                Interface.SetCurrentBefehlsIdNumber(outstandingBefehlsIdNbr.ToString("X"));
                // Passes true only for the RaiseCloseTest path (value 2).
                Interface.InvokeCurrentBefehlsIdButton(outstandingBefehlsIdInvoke == 2);
                outstandingBefehlsIdInvoke = 0;
            }

            // Outstanding Signalassistent
            if (outstandingSignalBeschriftungInvoke > 0)
            {
                // Radio options come grouped by group name, each mapped to an action that selects
                // it, along with the actions for the Weiter and Ende buttons.
                Interface.GetCurrentSignalassistentInvokeMethods(out Dictionary<string, Dictionary<string, Action>> radioGroups, out Action pressWeiter, out Action pressEnde);
                if (outstandingSignalBeschriftungInvoke == 1) // OK aus Form
                {
                    // Ende is pressed before the form is closed, so the editor's assistant
                    // finishes even if the form is already gone.
                    pressEnde();
                    if (signalBeschriftungForm != null && !signalBeschriftungForm.IsDisposed)
                    {
                        SynchronizationContext.Post(state =>
                        {
                            // A file prepared by the Weiter handler is undone before the form
                            // closes.
                            if (signalBeschriftungForm.UseGenerateOwnFile)
                                SignalBeschriftung.UnPrepareOwnFile(signalBeschriftungForm.GenerateOwnFilePattern);
                            signalBeschriftungForm.Close();
                            signalBeschriftungForm = null;
                        }, null);
                    }
                    outstandingSignalBeschriftungInvoke = 0;
                }
                else if (outstandingSignalBeschriftungInvoke == 2)
                {
                    if (signalBeschriftungForm != null && !signalBeschriftungForm.IsDisposed)
                    {
                        // Works on a copy, so the form's own list changes only through the posted
                        // assignment below.
                        List<string> beschriftungen = new List<string>(signalBeschriftungForm.AssistentAuswahl);
                        Interface.GetCurrentSignalassistentGeometry(out _, out int signalassistentHandle);
                        // An empty list ends the stepping; the form itself stays open and is
                        // closed when the assistant window goes away.
                        if (beschriftungen.Count == 0)
                            outstandingSignalBeschriftungInvoke = 0;
                        else if (outstandingSignalBeschriftungHandle != signalassistentHandle)
                        {
                            outstandingSignalBeschriftungHandle = signalassistentHandle;
                            foreach (KeyValuePair<string, Dictionary<string, Action>> kvp in radioGroups)
                            {
                                // Every group that offers the first label as an option gets it
                                // selected; groups without it are left alone.
                                if (kvp.Value.ContainsKey(beschriftungen[0]))
                                    kvp.Value[beschriftungen[0]]();
                            }
                            // The first label is consumed only when some group has more than one
                            // option. For example, two groups with three options in total give 3 >
                            // 2, so the label is removed; two single-option groups give 2 = 2, and
                            // it stays.
                            if (radioGroups.Sum(a => a.Value.Count) > radioGroups.Count)
                                beschriftungen.RemoveAt(0);
                            // The form's list is updated on the UI thread, so it shows the labels
                            // still to be applied.
                            SynchronizationContext.Post(state => { signalBeschriftungForm.AssistentAuswahl = beschriftungen.ToArray(); }, null);
                            // Weiter opens the next page, whose new handle allows the next step.
                            pressWeiter();
                        }
                    }
                    else
                        outstandingSignalBeschriftungInvoke = 0;
                }
                else
                    outstandingSignalBeschriftungInvoke = 0;
            }

            // Weitere Logik
            Interface.UpdateRecentOpenWindows(out int oldWindowCount, out int newWindowCount, out bool windowCountChanged);
            // Window titles and class names are scanned only when the number of editor windows
            // changed or the timer fired, since the scan is costly.
            if (windowCountChanged || bigRefresh)
            {
                Interface.RefreshBufferedEditorTitles();
                // The two dialogs are recognized by their window class names in the buffered list.
                bool newBefehlsIdWindowOpen = Interface.EditorClassNames.Contains("TFormBefehlscodeAbfragen");
                string z3dEdit = null;
                bool newSignalassistentWindowOpen = Interface.EditorClassNames.Contains("TFormSignalassistent");
                foreach (string str in Interface.EditorTitles)
                {
                    // When several titles match, the last one wins.
                    if (!string.IsNullOrEmpty(str) && str.StartsWith("Zusi 3D-Editor"))
                        z3dEdit = str;
                }
                // Reacts only to a change in open state, so the form is created once per opening
                // of the dialog.
                if (newBefehlsIdWindowOpen != BefehlsIdWindowOpen)
                {
                    BefehlsIdWindowOpen = newBefehlsIdWindowOpen;
                    if (BefehlsIdWindowOpen)
                    {
                        // Geometry and current ID are read now, on the polling thread; the posted
                        // callback only uses the copied values.
                        Interface.GetCurrentBefehlsIdGeometry(out Rectangle rct, out string currentName);
                        SynchronizationContext.Post(state =>
                        {
                            befehlsIdErmittlenForm = new BefehlsIdErmittlen();
                            befehlsIdErmittlenForm.Location = rct.Location;
                            befehlsIdErmittlenForm.Size = rct.Size;
                            // The editor shows the current ID in hexadecimal; if it does not
                            // parse, the form starts with 0.
                            int.TryParse(currentName, NumberStyles.HexNumber, null, out int newCurrentBefehlsId);
                            befehlsIdErmittlenForm.CurrentTextInputId = newCurrentBefehlsId;
                            befehlsIdErmittlenForm.Show();
                            // Switching TopMost on and off brings the form to the front once
                            // without keeping it above other windows.
                            befehlsIdErmittlenForm.TopMost = true;
                            befehlsIdErmittlenForm.TopMost = false;
                            // Position and size are applied both before and after Show, so the
                            // shown form matches the dialog's rectangle.
                            befehlsIdErmittlenForm.Location = rct.Location;
                            befehlsIdErmittlenForm.Size = rct.Size;
                            befehlsIdErmittlenForm.RaiseClose += (object o, EventArgs e) =>
                            {
                                // The handler only records the number and the mode; the editor is
                                // changed on the next Refresh.
                                outstandingBefehlsIdNbr = befehlsIdErmittlenForm.CurrentTextInputId;
                                outstandingBefehlsIdInvoke = 1;
                            };
                            befehlsIdErmittlenForm.RaiseCloseTest += (object o, EventArgs e) =>
                            {
                                outstandingBefehlsIdNbr = befehlsIdErmittlenForm.CurrentTextInputId;
                                outstandingBefehlsIdInvoke = 2;
                            };
                        }, null);
                    }
                    else if (befehlsIdErmittlenForm != null && !befehlsIdErmittlenForm.IsDisposed)
                    {
                        // When the dialog closes, the overlay form is closed on the UI thread as
                        // well.
                        SynchronizationContext.Post(state =>
                        {
                            befehlsIdErmittlenForm.Close();
                            befehlsIdErmittlenForm = null;
                        }, null);
                    }
                }
                if (newSignalassistentWindowOpen != SignalassistentWindowOpen)
                {
                    SignalassistentWindowOpen = newSignalassistentWindowOpen;
                    // Runs on both opening and closing of the assistant. The form is closed only
                    // if it exists and has no labels left, so a form still stepping through labels
                    // stays open.
                    if (!(signalBeschriftungForm == null || signalBeschriftungForm.IsDisposed || signalBeschriftungForm.AssistentAuswahl.Length > 0))
                    {
                        SynchronizationContext.Post(state =>
                        {
                            if (signalBeschriftungForm.UseGenerateOwnFile)
                                SignalBeschriftung.UnPrepareOwnFile(signalBeschriftungForm.GenerateOwnFilePattern);
                            signalBeschriftungForm.Close();
                            signalBeschriftungForm = null;
                        }, null);
                    }
                }
                // A changed title means another route may be open, so names, paths, watchers and
                // loaded data are rebuilt.
                if (z3dEditWindowBuffer != z3dEdit)
                {
                    z3dEditWindowBuffer = z3dEdit;
                    ZusiStreckendateiLaden();
                }

                // The countdown only moves on scan passes. A watcher event sets it to 10, so the
                // file is read on the tenth scan after it, and further events during the count do
                // not restart it.
                if (outstandingReloadStreckendatei > 0)
                {
                    outstandingReloadStreckendatei--;
                    if (outstandingReloadStreckendatei == 0)
                    {
                        // If the file was deleted, the previously loaded data stays in place.
                        if (File.Exists(StreckenDateiFullPath))
                        {
                            // Replaces StreckenDatei with the freshly parsed file.
                            using (FileStream stream = File.OpenRead(StreckenDateiFullPath))
                                StreckenDatei = Zusi.Deserialize(stream);
                        }
                        // The selection refers to element numbers, so it is read again against the
                        // newly loaded file, and its length is computed anew.
                        Interface.RefreshBufferEditorSelection();
                        // Clearing the old selection makes the length block below recompute even
                        // if the selection text did not change.
                        oldSelection = null;
                    }
                }
                if (outstandingReloadLs3Datei > 0)
                {
                    outstandingReloadLs3Datei--;
                    if (outstandingReloadLs3Datei == 0)
                    {
                        // As with the route file, a missing file leaves the old Ls3Datei in place.
                        if (File.Exists(Ls3DateiFullPath))
                        {
                            using (FileStream stream = File.OpenRead(Ls3DateiFullPath))
                                Ls3Datei = Zusi.Deserialize(stream);
                        }
                    }
                }

                // Checked on every scan while the assistant is open, not only when it opens, so
                // the form appears once the assistant shows one of the two supported radio groups.
                if (newSignalassistentWindowOpen)
                {
                    Interface.GetCurrentSignalassistentInvokeMethods(out Dictionary<string, Dictionary<string, Action>> radioGroups, out _, out _);
                    if ((signalBeschriftungForm == null || signalBeschriftungForm.IsDisposed)
                        && (radioGroups.ContainsKey("Tafelausführung") || radioGroups.ContainsKey("Bezeichnung")))
                    {
                        Interface.GetCurrentSignalassistentGeometry(out Rectangle rct, out int signalassistentHandle);
                        Interface.RefreshBufferEditorSelection();
                        // Entries look like "Element Nr. 42"; the first entry that parses to a
                        // number after removing that prefix gives the element ID, and 0 if none
                        // does.
                        string[] curSelection = Interface.GetCurrentEditorSelection();
                        int selectedId = 0;
                        foreach (string curStr in curSelection)
                        {
                            if (int.TryParse(curStr.Replace("Element Nr. ", ""), out int newId))
                            {
                                selectedId = newId;
                                break;
                            }
                        }
                        string DefaultSigName = "";
                        if (StreckenDatei != null && StreckenDatei.Strecken != null)
                        {
                            // Only the first route in the loaded file is searched.
                            Strecke.Element selectedElement = StreckenDatei.Strecken[0].Get_ElementById(selectedId);
                            if (selectedElement != null)
                            {
                                // The first signal in the blue direction is preferred; the green
                                // direction's first signal is used only if blue yields no name.
                                if (selectedElement.BlueDirectionInfo != null && selectedElement.BlueDirectionInfo.Signale != null && selectedElement.BlueDirectionInfo.Signale.Length > 0)
                                {
                                    Strecke.Signal sig = selectedElement.BlueDirectionInfo.Signale[0];
                                    if (string.IsNullOrEmpty(DefaultSigName))
                                        DefaultSigName = sig.Signalname;
                                }
                                if (selectedElement.GreenDirectionInfo != null && selectedElement.GreenDirectionInfo.Signale != null && selectedElement.GreenDirectionInfo.Signale.Length > 0)
                                {
                                    Strecke.Signal sig = selectedElement.GreenDirectionInfo.Signale[0];
                                    if (string.IsNullOrEmpty(DefaultSigName))
                                        DefaultSigName = sig.Signalname;
                                }
                            }
                        }
                        SynchronizationContext.Post(state =>
                        {
                            signalBeschriftungForm = new SignalBeschriftung();
                            // Tafelausführung takes precedence when both groups are present.
                            if (radioGroups.ContainsKey("Tafelausführung"))
                                signalBeschriftungForm.SettingTafelMode = SignalBeschriftung.TafelMode.Tafelausfuehrung;
                            else if (radioGroups.ContainsKey("Bezeichnung"))
                                signalBeschriftungForm.SettingTafelMode = SignalBeschriftung.TafelMode.Bezeichnung;
                            signalBeschriftungForm.Location = rct.Location;
                            signalBeschriftungForm.Size = rct.Size;
                            signalBeschriftungForm.NameAuswahl = DefaultSigName;
                            // The file name and its preceding backslash are cut off the relative
                            // path. For example, "\Routes\A\x.st3" with name "x.st3" becomes
                            // "\Routes\A", and then "\Routes\A\Signalbeschriftung".
                            if (!string.IsNullOrEmpty(StreckenDateiRelativePath))
                                signalBeschriftungForm.PfadAuswahl = StreckenDateiRelativePath.Remove(StreckenDateiRelativePath.Length - StreckenDateiName.Length - 1) + "\\Signalbeschriftung";
                            signalBeschriftungForm.Show();
                            signalBeschriftungForm.TopMost = true;
                            signalBeschriftungForm.TopMost = false;
                            signalBeschriftungForm.Location = rct.Location;
                            signalBeschriftungForm.Size = rct.Size;
                            // The Ende and Weiter handlers only set the pending state; the editor
                            // buttons are pressed by Refresh.
                            signalBeschriftungForm.RaiseEnde += (object o, EventArgs e) =>
                            {
                                outstandingSignalBeschriftungInvoke = 1;
                            };
                            signalBeschriftungForm.RaiseWeiter += (object o, EventArgs e) =>
                            {
                                if (signalBeschriftungForm.UseGenerateOwnFile)
                                {
                                    string temp = signalBeschriftungForm.PfadAuswahl;
                                    // The path handed to PrepareOwnFile always begins with a
                                    // backslash.
                                    if (!temp.StartsWith("\\"))
                                        temp = "\\" + temp;
                                    // The own file is prepared before stepping starts, so the
                                    // editor can offer it when the assistant pages are filled.
                                    SignalBeschriftung.PrepareOwnFile(signalBeschriftungForm.GenerateOwnFilePattern, signalBeschriftungForm.GenerateOwnFileSize, temp);
                                }
                                outstandingSignalBeschriftungInvoke = 2;
                            };

                        }, null);
                    }
                }
            }

            // Nothing about the selection is read unless a subscriber exists. Without a timer
            // refresh, the already buffered selection is used.
            if (SelectedLaengeEvent != null)
            {
                if (bigRefresh)
                    Interface.RefreshBufferEditorSelection();
                string[] currentBufferedSelection = Interface.GetCurrentEditorSelection();
                if (oldSelection == null)
                    oldSelection = new string[0];
                // Selections are compared by their concatenated text, so the sum is recomputed
                // only when it changes or after oldSelection was cleared.
                if (string.Join("", oldSelection) != string.Join("", currentBufferedSelection))
                {
                    oldSelection = currentBufferedSelection;
                    // Each element counts as the straight distance between its green and blue
                    // ends. For example, (0,0,0) to (3,4,0) gives 5. Entries that do not parse, or
                    // whose element is missing from the loaded route file, add 0.
                    SelectedLaenge = currentBufferedSelection.Sum(str1 =>
                    {
                        if (int.TryParse(str1.Replace("Element Nr. ", ""), out int newId) && StreckenDatei != null && StreckenDatei.Strecken != null)
                        {
                            Strecke.Element selectedElement = StreckenDatei.Strecken[0].Get_ElementById(newId);
                            if (selectedElement == null) return 0;
                            return Math.Sqrt((selectedElement.GreenLocation.X - selectedElement.BlueLocation.X) * (selectedElement.GreenLocation.X - selectedElement.BlueLocation.X) +
                                (selectedElement.GreenLocation.Y - selectedElement.BlueLocation.Y) * (selectedElement.GreenLocation.Y - selectedElement.BlueLocation.Y) +
                                (selectedElement.GreenLocation.Z - selectedElement.BlueLocation.Z) * (selectedElement.GreenLocation.Z - selectedElement.BlueLocation.Z));
                        }
                        return 0;
                    });
                    // This event is posted to the UI thread. IsFocusedChanged and RefreshedEvent
                    // below are raised on the thread that called Refresh.
                    SynchronizationContext.Post(state => { SelectedLaengeEvent(this, new EventArgs()); }, null);
                }
            }

            // Focus is queried on every call; the event fires only when the value changes.
            bool newIsFocused = Interface.IsFocused();
            if (IsFocused != newIsFocused)
            {
                IsFocused = newIsFocused;
                if (IsFocusedChanged != null)
                    IsFocusedChanged(this, new EventArgs());
            }

            // Raised at the end of every Refresh, after all state above has been updated.
            if (RefreshedEvent != null)
                RefreshedEvent(this, new EventArgs());
        }

        public void PostCloseWindowCommand()
        {
            // CloseWindows works on the forms directly; this queues it on the synchronization
            // context instead.
            SynchronizationContext.Post(state =>
            {
                CloseWindows();
            }, null);
        }

        public void CloseWindows()
        {
            // Each form is closed only if it still exists and is not disposed, and its field is
            // cleared so Refresh can create a new one.
            if (befehlsIdErmittlenForm != null && !befehlsIdErmittlenForm.IsDisposed)
            {
                befehlsIdErmittlenForm.Close();
                befehlsIdErmittlenForm = null;
            }
            if (signalBeschriftungForm != null && !signalBeschriftungForm.IsDisposed)
            {
                // As in Refresh, a prepared own file is undone before the signal form closes.
                if (signalBeschriftungForm.UseGenerateOwnFile)
                    SignalBeschriftung.UnPrepareOwnFile(signalBeschriftungForm.GenerateOwnFilePattern);
                signalBeschriftungForm.Close();
                signalBeschriftungForm = null;
            }
        }

        // =============== Streckendatei, Ls3-Datei
        public bool BefehlsIdWindowOpen { get; private set; }
        public bool SignalassistentWindowOpen { get; private set; }
        public string StreckenDateiName { get; private set; }
        public string Ls3DateiName { get; private set; }

        public string StreckenDateiFullPath { get; private set; }
        public string StreckenDateiRelativePath { get; private set; }
        public string Ls3DateiFullPath { get; private set; }

        public Zusi StreckenDatei { get; private set; }
        public Zusi Ls3Datei { get; private set; }

        /// <summary>
        /// The watchers and loaded data are cleared together with the names and paths, so no state
        /// from an earlier title survives.
        /// </summary>
        private void ClearDateien()
        {
            StreckenDateiName = null;
            Ls3DateiName = null;
            StreckenDateiFullPath = null;
            StreckenDateiRelativePath = null;
            Ls3DateiFullPath = null;
            streckenWatcher?.Dispose();
            streckenWatcher = null;
            ls3Watcher?.Dispose();
            ls3Watcher = null;
            StreckenDatei = null;
            Ls3Datei = null;
        }

        private void ZusiStreckendateiLaden()
        {
            if (string.IsNullOrEmpty(z3dEditWindowBuffer))
            {
                ClearDateien();
            }
            else
            {
                // The prefix is certain to be present, because z3dEditWindowBuffer only takes
                // titles that start with it. For example, "Zusi 3D-Editor [a.st3, b.ls3]" becomes
                // "[a.st3, b.ls3]", then "a.st3, b.ls3", then the two parts "a.st3" and "b.ls3".
                string editorTitle = z3dEditWindowBuffer.Remove(0, "Zusi 3D-Editor".Length).Trim();
                editorTitle = editorTitle.Replace("[", "").Replace("]", "");
                string[] splt = editorTitle.Split(new string[] { ", " }, StringSplitOptions.None);
                // State is cleared before parsing. A title that does not split into exactly two
                // parts leaves everything null.
                ClearDateien();
                if (splt.Length == 2)
                {
                    StreckenDateiName = splt[0];
                    Ls3DateiName = splt[1];
                    string[] dataDirs = Datei.GetZusiDataDirs();
                    // Data directories are searched in order, recursively, with the file name as
                    // the pattern; the first hit in the first directory that has one is used.
                    foreach (string dataDir in dataDirs)
                    {
                        string[] fileNames = Directory.GetFiles(dataDir, StreckenDateiName, SearchOption.AllDirectories);
                        if (fileNames.Length > 0)
                        {
                            StreckenDateiFullPath = fileNames[0];
                            // The relative path is kept with backslashes, as the files write
                            // it, and with exactly one leading backslash, whether or not the data
                            // directory ended in one.
                            StreckenDateiRelativePath = StreckenDateiFullPath.Remove(0, dataDir.Length).Replace(Path.DirectorySeparatorChar, '\\');
                            if (StreckenDateiRelativePath.StartsWith("\\"))
                                break;
                            StreckenDateiRelativePath = "\\" + StreckenDateiRelativePath;
                            break;
                        }
                    }
                    foreach (string dataDir in dataDirs)
                    {
                        string[] fileNames = Directory.GetFiles(dataDir, Ls3DateiName, SearchOption.AllDirectories);
                        if (fileNames.Length > 0)
                        {
                            Ls3DateiFullPath = fileNames[0];
                            break;
                        }
                    }
                    // Watchers are set up only for files that were found; the filter is the bare
                    // file name in the file's own directory.
                    if (File.Exists(StreckenDateiFullPath))
                    {
                        streckenWatcher = new FileSystemWatcher(Path.GetDirectoryName(StreckenDateiFullPath), StreckenDateiName);
                        FileSystemEventHandler changedHandler = new FileSystemEventHandler((object o, FileSystemEventArgs e) =>
                        {
                            // Watcher callbacks only start the countdown and never load files
                            // themselves; the load happens in Refresh.
                            if (outstandingReloadStreckendatei == 0)
                                outstandingReloadStreckendatei = 10;
                        });
                        streckenWatcher.Changed += changedHandler;
                        streckenWatcher.Created += changedHandler;
                        streckenWatcher.Deleted += changedHandler;
                        // A rename is treated like any other change; the handler ignores its
                        // arguments, so null is passed.
                        streckenWatcher.Renamed += new RenamedEventHandler((object o, RenamedEventArgs e) => { changedHandler(o, null); });
                        streckenWatcher.EnableRaisingEvents = true;
                    }
                    if (File.Exists(Ls3DateiFullPath))
                    {
                        ls3Watcher = new FileSystemWatcher(Path.GetDirectoryName(Ls3DateiFullPath), Ls3DateiName);
                        FileSystemEventHandler changedHandler = new FileSystemEventHandler((object o, FileSystemEventArgs e) =>
                        {
                            if (outstandingReloadLs3Datei == 0)
                                outstandingReloadLs3Datei = 10;
                        });
                        ls3Watcher.Changed += changedHandler;
                        ls3Watcher.Created += changedHandler;
                        ls3Watcher.Deleted += changedHandler;
                        ls3Watcher.Renamed += new RenamedEventHandler((object o, RenamedEventArgs e) => { changedHandler(o, null); });
                        ls3Watcher.EnableRaisingEvents = true;
                    }
                    // Setting both counters to 1 makes the reload block that follows in the same
                    // Refresh pass load both files at once.
                    outstandingReloadStreckendatei = 1;
                    outstandingReloadLs3Datei = 1;
                }
            }
        }
    }
}
