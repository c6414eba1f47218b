// STAND-IN for the simulator and its plug-in loader, which can't run here. It loads a traction
// plug-in DLL, calls its static ...Ex methods, builds the consist as native-style objects, hands
// it to each activated drive's Sibbling and runs frames with one 416-byte cab control record.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ZusiCLIProject.FileLibrary.Zusi3;

namespace ZusiCLIProject.Stubs
{
    public static class PluginHost
    {
        public delegate float GetFloat(IntPtr thisptr);

        /// <summary>One function table slot. Its delegate is made of the plug-in's own delegate type,
        /// since Mono hands back the original delegate for a pointer it made itself.</summary>
        private class Slot
        {
            public Func<string, float> Value;
            public string Name;
            public float Get(IntPtr thisptr) => Value(Name);
        }

        /// <summary>Function table slots (byte offsets) and the drive member each one reads.</summary>
        public static readonly KeyValuePair<int, string>[] Slots =
        {
            new(448, "Antriebskraft"), new(456, "Motorlast"), new(464, "Oberstrom"), new(472, "Motorstrom"), new(480, "Motorspannung"),
            new(504, "Motordrehzahl"), new(512, "Motormoment"), new(528, "Fahrstufe"), new(536, "ZylSolldruck"),
        };

        private static readonly List<Delegate> keepAlive = new List<Delegate>();

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: PluginHost <plugin.dll> [--info] [--activate 0,1] [--fzg Fahrstufe=3,Antriebskraft=20000,Oberstrom=100]...");
                Console.Error.WriteLine("       [--frames 10] [--dt 0.1] [--mode Echt] [--schub-ab 0] [--rheostat 0.5]");
                return 2;
            }
            var options = new Dictionary<string, string>();
            var fzge = new List<Dictionary<string, float>>();
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--info") options["info"] = "1";
                else if (args[i] == "--fzg") fzge.Add(ParseFzg(args[++i]));
                else options[args[i].TrimStart('-')] = args[++i];
            }
            Run(Assembly.LoadFrom(args[0]), options, fzge, Console.Out);
            return 0;
        }

        public static Dictionary<string, float> ParseFzg(string text)
        {
            var values = new Dictionary<string, float>();
            foreach (string pair in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=');
                values[kv[0]] = float.Parse(kv[1], CultureInfo.InvariantCulture);
            }
            return values;
        }

        public static void Run(Assembly plugin, Dictionary<string, string> options, List<Dictionary<string, float>> fzge, System.IO.TextWriter output)
        {
            string Option(string name, string fallback) => options.TryGetValue(name, out string v) ? v : fallback;
            Type entry = plugin.GetExportedTypes().First(t => t.GetMethod("VarianteAktivierenEx", BindingFlags.Public | BindingFlags.Static) != null);
            object Ex(string name, params object[] more) =>
                entry.GetMethod(name, BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { IntPtr.Zero, plugin, 0 }.Concat(more).ToArray());

            int varianten = (int)Ex("AnzahlVariantenEx");
            output.WriteLine("{0}: {1} Varianten", entry.Name, varianten);
            for (int i = 0; i < varianten; i++)
                output.WriteLine("  [{0}] {1}", i, Ex("VariantenNameEx", i));
            if (options.ContainsKey("info"))
                Ex("InfoEx");

            IntPtr stack = Marshal.AllocHGlobal(0x40);
            Marshal.Copy(new byte[0x40], 0, stack, 0x40);
            IntPtr stackCell = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(stackCell, stack);
            Ex("SetPointerToStackPointerEx", stackCell);

            var drives = new List<NativeMethods.IFahrzeugAntrieb>();
            foreach (string index in Option("activate", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var drive = (NativeMethods.IFahrzeugAntrieb)Ex("VarianteAktivierenEx", int.Parse(index));
                drives.Add(drive);
                PropertyInfo parent = drive.GetType().GetProperty("Parent");
                output.WriteLine("  aktiviert [{0}] {1}{2}", index, drive.GetType().Name,
                    parent == null ? "" : parent.GetValue(drive) == null ? " (ohne Hauptantrieb)" : " (an " + drives.IndexOf((NativeMethods.IFahrzeugAntrieb)parent.GetValue(drive)) + ")");
            }

            Type delegateType = typeof(GetFloat);
            foreach (var drive in drives)
            {
                PropertyInfo sibbling = drive.GetType().GetProperty("Sibbling");
                if (sibbling != null)
                    delegateType = sibbling.PropertyType.GetElementType().GetGenericArguments()[0].GetNestedType("GetFloat");
            }
            var consist = new List<IntPtr>();
            foreach (var drive in drives)
            {
                PropertyInfo oberstrom = drive.GetType().GetProperty("Oberstrom");
                consist.Add(NativeObject(delegateType, name => name == "Oberstrom"
                    ? (oberstrom == null ? 0f : (float)oberstrom.GetValue(drive))
                    : Convert.ToSingle(typeof(NativeMethods.IFahrzeugAntrieb).GetProperty(name).GetValue(drive))));
            }
            foreach (var fzg in fzge)
                consist.Add(NativeObject(delegateType, name => fzg.TryGetValue(name, out float v) ? v : 0f));
            foreach (var drive in drives)
            {
                PropertyInfo sibbling = drive.GetType().GetProperty("Sibbling");
                if (sibbling == null) continue;
                Type vtable = sibbling.PropertyType.GetElementType().GetGenericArguments()[0];
                sibbling.SetValue(drive, vtable.GetMethod("GetFzgeByThisptrs").Invoke(null, new object[] { consist.ToArray() }));
            }

            var mode = (NativeMethods.AntriebsRenderModus)Enum.Parse(typeof(NativeMethods.AntriebsRenderModus), Option("mode", "Echt"));
            double dt = double.Parse(Option("dt", "0.1"), CultureInfo.InvariantCulture);
            int frames = int.Parse(Option("frames", "0"));
            int schubAb = int.Parse(Option("schub-ab", "-1"));
            float rheostat = float.Parse(Option("rheostat", "0"), CultureInfo.InvariantCulture);
            IntPtr record = Marshal.AllocHGlobal(416);
            Marshal.Copy(new byte[416], 0, record, 416);
            for (int frame = 0; frame < frames; frame++)
            {
                Marshal.WriteByte(record, 56, (byte)(schubAb >= 0 && frame >= schubAb ? 1 : 0));
                Marshal.Copy(BitConverter.GetBytes(rheostat), 0, record + 60, 4);
                foreach (var drive in drives)
                {
                    drive.Berechnung(dt, mode, IntPtr.Zero);
                    drive.Bedienung(mode, record, 0);
                }
                byte[] r = new byte[416];
                Marshal.Copy(record, r, 0, 416);
                output.WriteLine(string.Format(CultureInfo.InvariantCulture, "t={0:0.0} Typ={1} Fstufe={2:0.####} Schub={3} Rheost={4:0.####} [392]={5:0.####} [396]={6:0.####}",
                    (frame + 1) * dt, r[32], BitConverter.ToSingle(r, 36), r[56], BitConverter.ToSingle(r, 60), BitConverter.ToSingle(r, 392), BitConverter.ToSingle(r, 396)));
            }
        }

        /// <summary>
        /// A native-style object: its first pointer-sized field points to a function table of 544
        /// bytes whose slots return the named value for the object.
        /// </summary>
        public static IntPtr NativeObject(Type delegateType, Func<string, float> value)
        {
            IntPtr table = Marshal.AllocHGlobal(544);
            Marshal.Copy(new byte[544], 0, table, 544);
            foreach (var slot in Slots)
            {
                Delegate f = Delegate.CreateDelegate(delegateType, new Slot() { Value = value, Name = slot.Value }, "Get");
                keepAlive.Add(f);
                Marshal.WriteIntPtr(table, slot.Key, Marshal.GetFunctionPointerForDelegate(f));
            }
            IntPtr obj = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(obj, table);
            return obj;
        }
    }
}
