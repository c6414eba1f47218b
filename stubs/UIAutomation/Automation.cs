// STAND-IN for UI Automation (System.Windows.Automation), which Mono has not. Running editor
// stand-ins publish their window trees as XML files, one per process id, in a folder both agree on
// (ZUSI_UIA_DIR, else <temp>/zusi-uia). Every XML element is an automation element with the
// attributes Name, ClassName, AutomationId, X, Y, Width, Height and Handle; the top-level windows
// are the children of the file's root. Focused="true" marks the focused element. SetValue, Invoke
// and Select are written back into the file (attributes Value, Invoked, Selected).
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace System.Windows.Automation
{
    /// <summary>
    /// Only Element and Children exist in this stub; UI Automation's TreeScope also has
    /// Descendants, Parent, Ancestors and Subtree.
    /// </summary>
    public enum TreeScope
    {
        Element = 1,
        Children = 2,
    }

    public class AutomationIdentifier
    {
        internal AutomationIdentifier(string name) { Name = name; }
        internal string Name { get; }
    }

    public class AutomationProperty : AutomationIdentifier
    {
        internal AutomationProperty(string name) : base(name) { }
    }

    public class AutomationPattern : AutomationIdentifier
    {
        internal AutomationPattern(string name) : base(name) { }
    }

    public class ElementNotAvailableException : InvalidOperationException
    {
        public ElementNotAvailableException() : base("The element is no longer available.") { }
    }

    public abstract class Condition
    {
        public static readonly Condition TrueCondition = new TrueConditionImpl();
        internal abstract bool Matches(AutomationElement element);

        private class TrueConditionImpl : Condition
        {
            internal override bool Matches(AutomationElement element) => true;
        }
    }

    public class PropertyCondition : Condition
    {
        public PropertyCondition(AutomationProperty property, object value)
        {
            Property = property;
            Value = value;
        }

        public AutomationProperty Property { get; }
        public object Value { get; }

        internal override bool Matches(AutomationElement element) => Equals(element.GetPropertyValue(Property, false), Value);
    }

    /// <summary>
    /// This stub offers only Count, CopyTo and enumeration, unlike UI Automation's collection,
    /// which also implements ICollection and has an indexer.
    /// </summary>
    public class AutomationElementCollection : IEnumerable
    {
        private readonly AutomationElement[] elements;
        internal AutomationElementCollection(IEnumerable<AutomationElement> elements) { this.elements = elements.ToArray(); }
        public int Count => elements.Length;
        public void CopyTo(AutomationElement[] array, int index) => elements.CopyTo(array, index);
        public IEnumerator GetEnumerator() => elements.GetEnumerator();
    }

    public class AutomationElement
    {
        public static readonly AutomationProperty ProcessIdProperty = new AutomationProperty("ProcessId");
        public static readonly AutomationProperty ClassNameProperty = new AutomationProperty("ClassName");
        public static readonly AutomationProperty NameProperty = new AutomationProperty("Name");
        public static readonly AutomationProperty AutomationIdProperty = new AutomationProperty("AutomationId");

        /// <summary>The process id and the child indexes from the file's root; the desktop has none.
        /// The snapshot serves the conditions of one FindAll; everything else reads the file anew.</summary>
        private readonly int processId;
        private readonly int[] path;
        private readonly XElement snapshot;

        private AutomationElement(int processId, int[] path, XElement snapshot)
        {
            this.processId = processId;
            this.path = path;
            this.snapshot = snapshot;
        }

        public static string Folder => Environment.GetEnvironmentVariable("ZUSI_UIA_DIR") ?? Path.Combine(Path.GetTempPath(), "zusi-uia");

        public static AutomationElement RootElement => new AutomationElement(0, null, null);

        public static AutomationElement FocusedElement
        {
            get
            {
                foreach (var tree in Trees())
                {
                    var focused = Walk(tree.Key, new int[0], tree.Value.Root).FirstOrDefault(e => (string)e.snapshot.Attribute("Focused") == "true");
                    if (focused != null) return focused;
                }
                return RootElement;
            }
        }

        public AutomationElementInformation Current => new AutomationElementInformation(this);

        /// <summary>
        /// This stub hands out all three patterns for any element but the desktop, whatever its
        /// class. UI Automation throws InvalidOperationException for a pattern the element does not
        /// support.
        /// </summary>
        public object GetCurrentPattern(AutomationPattern pattern)
        {
            if (path == null) throw new InvalidOperationException();
            if (pattern == ValuePattern.Pattern) return new ValuePattern(this);
            if (pattern == InvokePattern.Pattern) return new InvokePattern(this);
            if (pattern == SelectionItemPattern.Pattern) return new SelectionItemPattern(this);
            throw new InvalidOperationException();
        }

        public AutomationElementCollection FindAll(TreeScope scope, Condition condition)
        {
            var found = new List<AutomationElement>();
            if ((scope & TreeScope.Element) != 0 && condition.Matches(this)) found.Add(this);
            if ((scope & TreeScope.Children) != 0)
                found.AddRange(Children().Where(condition.Matches));
            return new AutomationElementCollection(found);
        }

        internal object GetPropertyValue(AutomationProperty property, bool live)
        {
            if (property == ProcessIdProperty) return processId;
            if (path == null) return "";
            return (string)(live ? Live() : snapshot).Attribute(property.Name) ?? "";
        }

        private IEnumerable<AutomationElement> Children()
        {
            if (path == null)
                return Trees().SelectMany(t => t.Value.Root.Elements().Select((e, i) => new AutomationElement(t.Key, new[] { i }, e)));
            return Live().Elements().Select((e, i) => new AutomationElement(processId, path.Concat(new[] { i }).ToArray(), e));
        }

        /// <summary>This element as the published file holds it now.</summary>
        private XElement Live()
        {
            string file = Path.Combine(Folder, processId + ".xml");
            XElement element = File.Exists(file) && IsRunning(processId) ? Load(file)?.Root : null;
            foreach (int index in path)
                element = element?.Elements().ElementAtOrDefault(index);
            if (element == null) throw new ElementNotAvailableException();
            return element;
        }

        private static IEnumerable<AutomationElement> Walk(int processId, int[] path, XElement element)
        {
            if (path.Length > 0) yield return new AutomationElement(processId, path, element);
            int i = 0;
            foreach (var child in element.Elements())
                foreach (var e in Walk(processId, path.Concat(new[] { i++ }).ToArray(), child))
                    yield return e;
        }

        /// <summary>The published trees of the processes that are still running.</summary>
        private static IEnumerable<KeyValuePair<int, XDocument>> Trees()
        {
            if (!Directory.Exists(Folder)) yield break;
            foreach (string file in Directory.GetFiles(Folder, "*.xml").OrderBy(f => f))
            {
                if (!int.TryParse(Path.GetFileNameWithoutExtension(file), out int pid) || !IsRunning(pid)) continue;
                XDocument doc = Load(file);
                if (doc != null) yield return new KeyValuePair<int, XDocument>(pid, doc);
            }
        }

        private static bool IsRunning(int pid)
        {
            try { return !Process.GetProcessById(pid).HasExited; }
            catch (ArgumentException) { return false; }
        }

        private static XDocument Load(string file)
        {
            for (int attempt = 0; attempt < 20; attempt++)
            {
                try { return XDocument.Load(file); }
                catch (Exception e) when (e is IOException || e is Xml.XmlException) { Thread.Sleep(25); }
            }
            return null;
        }

        /// <summary>Changes this element in the published file; it must still be there.</summary>
        internal void Write(Action<XElement> change)
        {
            string file = Path.Combine(Folder, processId + ".xml");
            XElement element = Live();
            change(element);
            string temp = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
            element.Document.Save(temp);
            File.Copy(temp, file, true);
            File.Delete(temp);
        }
    }

    public struct AutomationElementInformation
    {
        private readonly AutomationElement element;
        internal AutomationElementInformation(AutomationElement element) { this.element = element; }

        private string Text(string name) => (string)element.GetPropertyValue(new AutomationProperty(name), true);
        private double Number(string name) => double.TryParse(Text(name), Globalization.NumberStyles.Float, Globalization.CultureInfo.InvariantCulture, out double v) ? v : 0;

        public string Name => Text("Name");
        public string ClassName => Text("ClassName");
        public int ProcessId => (int)element.GetPropertyValue(AutomationElement.ProcessIdProperty, true);
        public int NativeWindowHandle => (int)Number("Handle");
        public Rect BoundingRectangle => new Rect(Number("X"), Number("Y"), Number("Width"), Number("Height"));
    }

    public class ValuePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("Value");
        private readonly AutomationElement element;
        internal ValuePattern(AutomationElement element) { this.element = element; }
        public void SetValue(string value) => element.Write(e => e.SetAttributeValue("Value", value));
    }

    public class InvokePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("Invoke");
        private readonly AutomationElement element;
        internal InvokePattern(AutomationElement element) { this.element = element; }
        /// <summary>
        /// Here Invoke performs no action, unlike UI Automation. It only raises the element's
        /// Invoked count in the file by one, starting from 0 when the attribute is absent.
        /// </summary>
        public void Invoke() => element.Write(e => e.SetAttributeValue("Invoked", ((int?)e.Attribute("Invoked") ?? 0) + 1));
    }

    public class SelectionItemPattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern("SelectionItem");
        private readonly AutomationElement element;
        internal SelectionItemPattern(AutomationElement element) { this.element = element; }

        public void Select() => element.Write(e =>
        {
            foreach (var sibling in e.Parent.Elements()) sibling.SetAttributeValue("Selected", null);
            e.SetAttributeValue("Selected", "true");
        });
    }
}
