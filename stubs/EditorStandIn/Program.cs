// STAND-IN for the simulator's 3D editor, a host program that can't run here. Its assembly is
// named Zusi3DEditor so that the extension finds its process. It publishes the window tree given
// as an XML file under its process id for the UI Automation stand-in, and prints every change the
// extension writes into it (value set, button pressed, option selected) until it ends. Editing the
// published file while it runs plays the user: selecting elements, focusing, opening or closing a
// dialog.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.Windows.Automation;

namespace ZusiCLIProject.Stubs
{
    public static class EditorStandIn
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Zusi3DEditor <window-tree.xml>");
                return 2;
            }
            // Mono names a process after its runtime binary, so the stand-in runs itself again under
            // a copy of the runtime named Zusi3DEditor, the name the extension looks for.
            string runtime = Process.GetCurrentProcess().MainModule.FileName;
            if (Path.GetFileNameWithoutExtension(runtime) != "Zusi3DEditor")
            {
                string copy = Path.Combine(Path.GetTempPath(), "zusi3deditor-runtime", "Zusi3DEditor");
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                if (!File.Exists(copy) || new FileInfo(copy).Length != new FileInfo(runtime).Length)
                    File.Copy(runtime, copy, true);
                var child = Process.Start(new ProcessStartInfo(copy, "\"" + typeof(EditorStandIn).Assembly.Location + "\" \"" + args[0] + "\"") { UseShellExecute = false });
                child.WaitForExit();
                return child.ExitCode;
            }
            Directory.CreateDirectory(AutomationElement.Folder);
            string published = Path.Combine(AutomationElement.Folder, Process.GetCurrentProcess().Id + ".xml");
            File.Copy(args[0], published, true);
            Console.WriteLine("published {0}", published);
            Console.CancelKeyPress += (o, e) => File.Delete(published);
            AppDomain.CurrentDomain.ProcessExit += (o, e) => File.Delete(published);

            Dictionary<string, string> before = Snapshot(published);
            while (File.Exists(published))
            {
                Thread.Sleep(200);
                Dictionary<string, string> now = Snapshot(published);
                if (now == null) continue;
                foreach (string line in Changes(before, now))
                    Console.WriteLine(line);
                before = now;
            }
            return 0;
        }

        /// <summary>The Value, Invoked and Selected attributes of every element, keyed by its path.</summary>
        public static Dictionary<string, string> Snapshot(string file)
        {
            try
            {
                var result = new Dictionary<string, string>();
                Walk(XDocument.Load(file).Root, "", result);
                return result;
            }
            catch (Exception e) when (e is IOException || e is System.Xml.XmlException)
            {
                return null;
            }
        }

        private static void Walk(XElement element, string path, Dictionary<string, string> result)
        {
            int i = 0;
            foreach (XElement child in element.Elements())
            {
                string childPath = path + "/" + ((string)child.Attribute("Name") ?? (string)child.Attribute("ClassName") ?? child.Name.LocalName) + "[" + i++ + "]";
                foreach (string attribute in new[] { "Value", "Invoked", "Selected" })
                    result[childPath + "@" + attribute] = (string)child.Attribute(attribute);
                Walk(child, childPath, result);
            }
        }

        public static IEnumerable<string> Changes(Dictionary<string, string> before, Dictionary<string, string> now)
        {
            foreach (var entry in now.Where(e => e.Value != null && (before == null || !before.TryGetValue(e.Key, out string old) || old != e.Value)))
            {
                string path = entry.Key.Substring(0, entry.Key.LastIndexOf('@'));
                if (entry.Key.EndsWith("@Value")) yield return "value set: " + path + " = " + entry.Value;
                else if (entry.Key.EndsWith("@Invoked")) yield return "button pressed: " + path;
                else yield return "option selected: " + path;
            }
        }
    }
}
