/*
 * Turns driver changes of the summed notch position of neighbouring drive units into two float
 * values written into a native protocol block, which makes this drive a sound trigger. The nested
 * AntriebVtable reads each neighbour's function table from native memory, binds its float getters
 * to delegates and caches them per table address. Bedienung sums those getters over Sibbling, so
 * Sibbling must be assigned before the first Bedienung call. The static ...Ex methods report one
 * variant and create instances. The static StackPointer reads a pointer that was set through
 * SetPointerToStackPointerEx.
 */
using ZusiCLIProject.FileLibrary.Zusi3;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace ZusiCLIProject.EntryPoints
{
    [SupportedOSPlatform("windows")]
    public class FahrzeugAntrieb141 : NativeMethods.IFahrzeugAntrieb
    {
        /// <summary>
        /// Binds float getters of a native object to managed delegates, found at fixed byte offsets
        /// in the object's function table.
        /// </summary>
        public class AntriebVtable
        {
            /// <summary>
            /// Keyed by function-table address, so all native objects sharing one table share one
            /// AntriebVtable instance.
            /// </summary>
            public static Dictionary<IntPtr, AntriebVtable> ExistingTables { get; set; } = new Dictionary<IntPtr, AntriebVtable>();
            public delegate float GetFloat(IntPtr thisptr);
            public GetFloat fAntriebskraft { get; set; }
            public GetFloat fFahrstufe { get; set; }
            public GetFloat fMotormoment { get; set; }
            public GetFloat fMotorlast { get; set; }
            public GetFloat fZylSolldruck { get; set; }
            public GetFloat fMotordrehzahl { get; set; }
            public GetFloat fMotorstrom { get; set; }
            public GetFloat fMotorspannung { get; set; }
            public GetFloat fOberstrom { get; set; }

            /// <summary>
            /// The first pointer-sized word at thisptr is taken as the function-table address. On a
            /// cache miss, 544 bytes of the table are copied on 64-bit and each getter is read at a
            /// byte offset. For example, 448 reads the 8-byte entry at slot 56. On 4-byte pointers
            /// the method throws before any delegate is bound, so only 64-bit processes get a
            /// result.
            /// </summary>
            public static AntriebVtable GetByThisptr(IntPtr thisptr)
            {
                if (!(IntPtr.Size == 8 || IntPtr.Size == 4))
                {
                    throw new NotImplementedException();
                }
                byte[] thisptrBytes = new byte[IntPtr.Size];
                Marshal.Copy(thisptr, thisptrBytes, 0, thisptrBytes.Length);
                var tablePtr = new IntPtr(IntPtr.Size == 8 ? BitConverter.ToInt64(thisptrBytes, 0) : BitConverter.ToInt32(thisptrBytes, 0));
                if (ExistingTables.TryGetValue(tablePtr, out var possiblyExisting))
                {
                    return possiblyExisting;
                }
                var atb = new AntriebVtable();
                byte[] fktAddresses = new byte[544 / (IntPtr.Size == 8 ? 1 : 2)];
                Marshal.Copy(tablePtr, fktAddresses, 0, fktAddresses.Length);
                Func<int, IntPtr> getPointer = (offset) =>
                    IntPtr.Size == 8 ? new IntPtr(BitConverter.ToInt64(fktAddresses, offset)) : new IntPtr(BitConverter.ToInt32(fktAddresses, offset / 2));
                if (IntPtr.Size == 4)
                {
                    throw new NotImplementedException("Delphi-Calling-Convention required.");
                }
                atb.fAntriebskraft = (GetFloat)Marshal.GetDelegateForFunctionPointer(getPointer(448), typeof(GetFloat));
                atb.fFahrstufe = (GetFloat)Marshal.GetDelegateForFunctionPointer(getPointer(528), typeof(GetFloat));
                atb.fMotormoment = (GetFloat)Marshal.GetDelegateForFunctionPointer(getPointer(512), typeof(GetFloat));
                atb.fMotorlast = (GetFloat)Marshal.GetDelegateForFunctionPointer(getPointer(456), typeof(GetFloat));
                atb.fZylSolldruck = (GetFloat)Marshal.GetDelegateForFunctionPointer(getPointer(536), typeof(GetFloat));
                atb.fMotordrehzahl = (GetFloat)Marshal.GetDelegateForFunctionPointer(getPointer(504), typeof(GetFloat));
                atb.fMotorstrom = (GetFloat)Marshal.GetDelegateForFunctionPointer(getPointer(472), typeof(GetFloat));
                atb.fMotorspannung = (GetFloat)Marshal.GetDelegateForFunctionPointer(getPointer(480), typeof(GetFloat));
                atb.fOberstrom = (GetFloat)Marshal.GetDelegateForFunctionPointer(getPointer(464), typeof(GetFloat));
                // Add runs only after the lookup above missed, so the key is new here.
                ExistingTables.Add(tablePtr, atb);
                return atb;
            }
            /// <summary>
            /// Pairs each pointer with its resolved table, in input order, so the delegates can
            /// later be invoked with their own object pointer.
            /// </summary>
            public static KeyValuePair<AntriebVtable, IntPtr>[] GetFzgeByThisptrs(IntPtr[] thisptrs)
            {
                var sib = new KeyValuePair<AntriebVtable, IntPtr>[thisptrs.Length];
                for (int i = 0; i < thisptrs.Length; i++)
                {
                    sib[i] = new KeyValuePair<AntriebVtable, IntPtr>(GetByThisptr(thisptrs[i]), thisptrs[i]);
                }
                return sib;
            }
        }

        public Random Rng { get; private set; }
        public FahrzeugAntrieb141()
        {
            Rng = new Random();
        }
        public byte Antriebstyp => 7;

        /// <summary>
        /// Works only when the driver operates the lever in the two listed modes. It writes into
        /// fstProtokoll at byte offset 392 (320+76-4) a trigger flag and at 396 (320+80-4) a
        /// volume.
        /// </summary>
        public void Bedienung(NativeMethods.AntriebsRenderModus antriebsRenderModus, IntPtr fstProtokoll, float sp)
        {
            if (!((antriebsRenderModus == NativeMethods.AntriebsRenderModus.arm_UebergangAufListe)
                || (antriebsRenderModus == NativeMethods.AntriebsRenderModus.arm_ImmerAusfuehren)))
            {
                return; //Man kann keine Änderung bei der nennenswert messbaren Geschwindigkeit erwarten, daher machen wir das Berechnen einfach nur dann, wenn der Fahrer am Hebel rumfuhrwerkt.
            }
            float fahrstufe = 0;
            // Throws NullReferenceException if Sibbling was never assigned.
            foreach (var kvp in Sibbling)
            {
                fahrstufe += kvp.Key.fFahrstufe(kvp.Value);
            }
            // Compares with the rounded sum, using banker's rounding, so 2.5 becomes 2. If the old
            // value was 2, a sum of 2.4 counts as no change, and 2.6 (rounded to 3) counts as a
            // change. With no change, the flag is cleared to 0 and the previous volume is written
            // again.
            if (Math.Abs(oldFahrstufe - Math.Round(fahrstufe)) < 0.1)
            {
                Marshal.Copy(BitConverter.GetBytes(0f), 0, new IntPtr(fstProtokoll.ToInt64() + 320 + 76 - 4), 4);
                Marshal.Copy(BitConverter.GetBytes(oldSoundVol), 0, new IntPtr(fstProtokoll.ToInt64() + 320 + 80 - 4), 4);
                return;
            }
            float oberstrom = 0;
            foreach (var kvp in Sibbling)
            {
                oberstrom += kvp.Key.fOberstrom(kvp.Value);
            }
            // Next(2, 100) yields 2 to 99, giving volumes from 0.02 to 0.99. A summed overhead
            // current below 0.5 replaces this with a fixed 0.3.
            var soundvol = Rng.Next(2, 100) / 100f;
            if (oberstrom < 0.5f)
            {
                soundvol = 0.3f;
            }
            Marshal.Copy(BitConverter.GetBytes(soundvol), 0, new IntPtr(fstProtokoll.ToInt64() + 320 + 80 - 4), 4);
            Marshal.Copy(BitConverter.GetBytes(1f), 0, new IntPtr(fstProtokoll.ToInt64() + 320 + 76 - 4), 4);
            // Stores the rounded value, so the next call compares against a whole number.
            oldFahrstufe = (float)Math.Round(fahrstufe);
            oldSoundVol = soundvol;
        }
        private float oldFahrstufe = 0;
        private float oldSoundVol = 0;
        /// <summary>
        /// Total of all deltaT values passed to Berechnung.
        /// </summary>
        private double t = 0;
        public void Berechnung(double deltaT, NativeMethods.AntriebsRenderModus antriebsRenderModus, IntPtr mehrfachtraktionsdaten)
        {
            t += deltaT;
        }
        public void VorspanntraktionsdatenSetzen(float sp, float sollLeistungNormiert)
        {
        }

        public void Nullstellungszwang()
        {
        }

        public byte Hauptschalterzustand { get; set; }

        /// <summary>
        /// Every remaining interface member returns a constant: zero forces, currents and speeds,
        /// notch reported as 0, main switch in and engine running.
        /// </summary>
        public float GetMaxAntriebskraft(float sp) => 0;

        public float Antriebskraft => 0;

        public float AntriebskraftSollNormiert => 0;

        public float Motorstrom => 0;

        public float Motorspannung => 0;

        public int Achsen => 0;

        public float SollZugkraft => 0;

        public float Motordrehzahl => 0;

        public float Motormoment => 0;

        public float Motorlast => 0;

        public float Fahrstufe => 0;

        public float ZylSolldruck => 0;

        public bool FahrstufeIst0 => true;

        public bool NullstellungszwangAktiv => false;

        public bool HasHauptschalterausloesungWgOLEnde(NativeMethods.Fahrleitungstyp fahrlTyp, float spannungsfaktor) => false;
        public bool HasHauptschalterausloesungWgOberstrom => false;
        public bool HauptschalterDrin => true;
        public bool DieselmotorLaeuft => true;

        /// <summary>
        /// Must be filled, for example from AntriebVtable.GetFzgeByThisptrs, before Bedienung runs.
        /// </summary>
        public KeyValuePair<AntriebVtable, nint>[] Sibbling { get; set; }

        public static void InfoEx(IntPtr callerOrNull, Assembly assembly, int id)
        {
            // The message describes the same two writes that Bedienung performs on a notch change.
            MessageBox.Show("Erzeugt bei Änderung der Fahrstufe auf Fahrzeugintern 19 eine 1 und auf Fahrzeugintern 20 einen zufälligen Wert zwischen 0.2 und 1. Hierzu werden die anderen Antriebe ausgelesen.", "141-DLL");
        }

        /// <summary>
        /// Exactly one variant is offered, so VariantenNameEx and VarianteAktivierenEx ignore
        /// index.
        /// </summary>
        public static int AnzahlVariantenEx(IntPtr callerOrNull, Assembly assembly, int id)
        {
            return 1;
        }

        public static string VariantenNameEx(IntPtr callerOrNull, Assembly assembly, int id, int index)
        {
            return "Sound-Extension der 141";
        }

        public static NativeMethods.IFahrzeugAntrieb VarianteAktivierenEx(IntPtr callerOrNull, Assembly assembly, int id, int index)
        {
            // Each call returns a new instance with its own Random and its own remembered notch
            // and volume.
            return new FahrzeugAntrieb141();
        }

        /// <summary>
        /// Stays zero until SetPointerToStackPointerEx is called, which makes StackPointer return
        /// zero.
        /// </summary>
        private static IntPtr PointerToStackPointer = IntPtr.Zero;

        public static void SetPointerToStackPointerEx(IntPtr callerOrNull, Assembly assembly, int id, IntPtr sp)
        {
            PointerToStackPointer = sp;
        }

        /// <summary>
        /// Dereferences the stored pointer once, reading 4 or 8 bytes to match the process pointer
        /// size. Any other size throws.
        /// </summary>
        public static IntPtr StackPointer
        {
            get
            {
                if (PointerToStackPointer == IntPtr.Zero)
                {
                    return IntPtr.Zero;
                }
                if (IntPtr.Size == 4)
                {
                    var tmpStackPointerAdr = new byte[4];
                    Marshal.Copy(PointerToStackPointer, tmpStackPointerAdr, 0, tmpStackPointerAdr.Length);
                    return new IntPtr(BitConverter.ToInt32(tmpStackPointerAdr, 0));
                }
                else if (IntPtr.Size == 8)//Means: this code is run in the actual Zusi-software
                {
                    var tmpStackPointerAdr = new byte[8];
                    Marshal.Copy(PointerToStackPointer, tmpStackPointerAdr, 0, tmpStackPointerAdr.Length);
                    return new IntPtr(BitConverter.ToInt64(tmpStackPointerAdr, 0));
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
        }
    }
}
