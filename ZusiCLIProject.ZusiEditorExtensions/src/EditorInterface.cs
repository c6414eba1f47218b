/*
 * Reads and drives the windows of one editor process through UI Automation. It finds them among
 * the desktop root's direct children by process id, then descends by class name, automation id or
 * name. Most methods query afresh on every call. RefreshBufferEditorSelection caches the check-box
 * tree elements that GetCurrentEditorSelection reads later, so it must be called first.
 * UpdateRecentOpenWindows keeps a window count between calls. The methods for the command-id
 * dialog and the signal assistant find those top-level windows by class name. They work their
 * fields, buttons and radio buttons through the Value, Invoke and SelectionItem patterns and rely
 * on child order to tell buttons apart.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Automation;
using System.Drawing;
using System.Linq;
using System.Diagnostics;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions
{
    public class EditorInterface
    {
        /// <summary>
        /// Keeps the Process object; the id-only constructor leaves Process null.
        /// </summary>
        public EditorInterface(Process process)
        {
            Process = process;
            ProcessId = process.Id;
        }

        public EditorInterface(int processId)
        {
            Process = null;
            ProcessId = processId;
        }

        public Process Process { get; private set; }
        public int ProcessId { get; private set; }

        public bool IsFocused()
        {
            // True only when the element holding keyboard focus belongs to this process.
            return AutomationElement.FocusedElement.Current.ProcessId == ProcessId;
        }

        // Bedienung der Editorfenster checkBoxes
        private static AutomationElement[] ReadCollection(AutomationElementCollection col)
        {
            var res = new AutomationElement[col.Count];
            col.CopyTo(res, 0);
            return res;
        }


        /// <summary>
        /// Runs FindAll on each input element and concatenates the results in input order; empty
        /// input gives an empty array. Example: two windows with 3 and 2 matches give 5 elements,
        /// the first window's 3 first.
        /// </summary>
        private static AutomationElement[] FindAllAutoEl(AutomationElement[] automationElements, TreeScope treeScope, Condition condition)
        {
            var cols = new AutomationElementCollection[automationElements.Length];
            var c = 0;
            for (var i = 0; i < automationElements.Length; i++)
            {
                cols[i] = automationElements[i].FindAll(treeScope, condition);
                c += cols[i].Count;
            }
            var autelList = new AutomationElement[c];
            var j = 0;
            foreach (var col in cols)
            {
                col.CopyTo(autelList, j);
                j += col.Count;
            }
            return autelList;
        }

        public void RefreshBufferEditorSelection()
        {
            // Path: top-level windows of the process, their TTBXDock children, the child named
            // "Klicken + Anzeige", then its TTreeViewCheckBox controls, stored for
            // GetCurrentEditorSelection.
            var editors = ReadCollection(AutomationElement.RootElement.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ProcessIdProperty, ProcessId)));
            var auelViews = FindAllAutoEl(editors, TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, "TTBXDock"));
            var auelViewsEditor = FindAllAutoEl(auelViews, TreeScope.Children, new PropertyCondition(AutomationElement.NameProperty, "Klicken + Anzeige"));
            aElementAuswahlTreeChild = FindAllAutoEl(auelViewsEditor, TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, "TTreeViewCheckBox"));
        }

        /// <summary>
        /// Starts empty, so GetCurrentEditorSelection returns an empty array before any refresh.
        /// </summary>
        private AutomationElement[] aElementAuswahlTreeChild = new AutomationElement[] { };

        public string[] GetCurrentEditorSelection()
        {
            // Reads the direct children of the tree controls cached at the last refresh and
            // returns their names in tree order.
            var children = FindAllAutoEl(aElementAuswahlTreeChild, TreeScope.Children, Condition.TrueCondition);
            var result = new string[children.Length];
            for (var i = 0; i < children.Length; i++)
            {
                result[i] = children[i].Current.Name;
            }
            return result;
        }

        public string[] EditorTitles { get; private set; }
        public string[] EditorClassNames { get; private set; }

        public void RefreshBufferedEditorTitles()
        {
            var editors = ReadCollection(AutomationElement.RootElement.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ProcessIdProperty, ProcessId)));
            // Title bars are collected across all windows, so EditorTitles counts title bars while
            // EditorClassNames counts windows; the two arrays need not line up by index.
            var titlebars = FindAllAutoEl(editors, TreeScope.Children, new PropertyCondition(AutomationElement.AutomationIdProperty, "TitleBar"));
            var name = new string[titlebars.Length];
            for (var i = 0; i < titlebars.Length; i++)
            {
                name[i] = titlebars[i].Current.Name;
            }
            var clsName = new string[editors.Length];
            for (var i = 0; i < editors.Length; i++)
            {
                clsName[i] = editors[i].Current.ClassName;
            }
            EditorTitles = name;
            EditorClassNames = clsName;
        }

        // Öffnen neuer Editorfenster

        private int recentOpenWindows;
        /// <summary>
        /// Compares the current number of top-level windows with the count stored by the previous
        /// call, then stores the new count; the first call compares against 0. Example: 2 windows,
        /// then 3, gives oldCount 2, newCount 3, changed true.
        /// </summary>
        public void UpdateRecentOpenWindows(out int oldCount, out int newCount, out bool changed)
        {
            var editors = ReadCollection(AutomationElement.RootElement.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ProcessIdProperty, ProcessId)));
            newCount = editors.Length;
            oldCount = recentOpenWindows;
            changed = (newCount != oldCount);
            recentOpenWindows = newCount;
        }

        // Bedienung Befehls-ID Fenster

        public void GetCurrentBefehlsIdGeometry(out Rectangle r, out string currentName)
        {
            var editors = ReadCollection(AutomationElement.RootElement.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ProcessIdProperty, ProcessId)));
            // TreeScope.Element tests each window itself, so only top-level windows of this class
            // are kept.
            var auels = FindAllAutoEl(editors, TreeScope.Element, new PropertyCondition(AutomationElement.ClassNameProperty, "TFormBefehlscodeAbfragen"));
            // The loop returns on its first pass: only the first matching dialog counts, and its
            // first TLabeledEditCH child supplies currentName.
            for (var i = 0; i < auels.Length; ++i)
            {
                var auel = auels[i];
                var rect = auel.Current.BoundingRectangle;
                r = new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
                var children = ReadCollection(auel.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, "TLabeledEditCH")));
                currentName = children[0].Current.Name;
                return;
            }
            // Reached only when no such dialog is open; the out parameters stay unassigned, which
            // the throw allows.
            throw new ArgumentOutOfRangeException();
        }

        public void SetCurrentBefehlsIdNumber(string text)
        {
            var editors = ReadCollection(AutomationElement.RootElement.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ProcessIdProperty, ProcessId)));
            var auels = FindAllAutoEl(editors, TreeScope.Element, new PropertyCondition(AutomationElement.ClassNameProperty, "TFormBefehlscodeAbfragen"));
            var auelIds = FindAllAutoEl(auels, TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, "TLabeledEditCH"));

            // The text goes into the first edit field found across all matching dialogs.
            var valuePattern = (ValuePattern)auelIds[0].GetCurrentPattern(ValuePattern.Pattern);
            valuePattern.SetValue(text);
        }

        public void InvokeCurrentBefehlsIdButton(bool testButton)
        {
            var editors = ReadCollection(AutomationElement.RootElement.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ProcessIdProperty, ProcessId)));
            var auels = FindAllAutoEl(editors, TreeScope.Element, new PropertyCondition(AutomationElement.ClassNameProperty, "TFormBefehlscodeAbfragen"));
            var auelButtons = FindAllAutoEl(auels, TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, "TButton"));

            // Child order picks the button: index 0 when testButton is true, index 1 otherwise.
            var invokePattern = (InvokePattern)auelButtons[testButton ? 0 : 1].GetCurrentPattern(InvokePattern.Pattern);
            invokePattern.Invoke();
        }

        public void SelectSignalassistentFernstellbezirkKennbuchstabe()
        {
            // Selects the option named "Fernstellbezirk + Kennbuchstabe" in the first group that
            // radioGroups enumerates, then presses the button bound as Weiter.
            GetCurrentSignalassistentInvokeMethods(out var radioGroups, out var pressWeiter, out _);
            radioGroups.Values.ToArray()[0]["Fernstellbezirk + Kennbuchstabe"]();
            pressWeiter();
        }

        public void GetCurrentSignalassistentInvokeMethods(out System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, Action>> radioGroups, out Action pressWeiter, out Action pressEnde)
        {
            var editors = ReadCollection(AutomationElement.RootElement.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ProcessIdProperty, ProcessId)));
            var auelsSignalassistent = FindAllAutoEl(editors, TreeScope.Element, new PropertyCondition(AutomationElement.ClassNameProperty, "TFormSignalassistent"));
            // The assistant's TPanel children hold nested TPanels with the radio groups, while the
            // buttons are taken from the first-level panels.
            var auels2ContentPanel = FindAllAutoEl(auelsSignalassistent, TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, "TPanel"));
            var auels2Panel = FindAllAutoEl(auels2ContentPanel, TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, "TPanel"));
            var auelsRadioGroups = FindAllAutoEl(auels2Panel, TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, "TRadioGroup"));
            var auels2Bottom = FindAllAutoEl(auels2ContentPanel, TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, "TButton"));

            // Buttons are bound by position, index 1 as Weiter and index 0 as Ende; the patterns
            // are fetched now and invoked only when the returned action is called.
            var aPressWeiter = auels2Bottom.Length < 2 ? null : (InvokePattern)auels2Bottom[1].GetCurrentPattern(InvokePattern.Pattern);
            pressWeiter = () =>
            {
                aPressWeiter.Invoke();
            };
            var aPressEnde = auels2Bottom.Length < 1 ? null : (InvokePattern)auels2Bottom[0].GetCurrentPattern(InvokePattern.Pattern);
            pressEnde = () =>
            {
                aPressEnde.Invoke();
            };

            radioGroups = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, Action>>();
            foreach (var auelRadioGroup in auelsRadioGroups)
            {
                var name = auelRadioGroup.Current.Name;
                // Each TGroupButton's name maps to an action that selects it; a repeated option
                // name within one group makes Add throw.
                var auelGroupChildren = ReadCollection(auelRadioGroup.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, "TGroupButton")));
                var options = new System.Collections.Generic.Dictionary<string, Action>();
                foreach (var auelGroupChild in auelGroupChildren)
                {
                    var aRadioButton = (SelectionItemPattern)auelGroupChild.GetCurrentPattern(SelectionItemPattern.Pattern);
                    options.Add(auelGroupChild.Current.Name, () =>
                    {
                        aRadioButton.Select();
                    });
                }
                while (radioGroups.ContainsKey(name)) name += ".";
                radioGroups.Add(name, options);
            }
        }

        public void GetCurrentSignalassistentGeometry(out Rectangle r, out int handle)
        {
            var editors = ReadCollection(AutomationElement.RootElement.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ProcessIdProperty, ProcessId)));
            var auels = FindAllAutoEl(editors, TreeScope.Element, new PropertyCondition(AutomationElement.ClassNameProperty, "TFormSignalassistent"));
            for (var i = 0; i < auels.Length; ++i)
            {
                var auel = auels[i];
                var rect = auel.Current.BoundingRectangle;
                r = new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
                // Reports the first assistant window found, with its bounds and native window
                // handle.
                handle = auel.Current.NativeWindowHandle;
                return;
            }
            // With no assistant open this returns an empty rectangle and handle 0 instead of
            // throwing, unlike GetCurrentBefehlsIdGeometry.
            r = new Rectangle();
            handle = 0;
        }
    }
}
