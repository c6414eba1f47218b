/*
 * Implements a drive for a simulated vehicle that produces no traction of its own: it rewrites the
 * driver-control record passed in by native code and reports summed values from neighbouring
 * vehicles. Bedienung copies the 416-byte record at fstProtokoll into a managed buffer and reads
 * Typ, Schub, Fstufe and Rheost. When Schub is set, it replaces them with a notch from 0 to 28,
 * stepped up or down to bring the Sibbling vehicles' summed Antriebskraft near a target, and
 * writes the buffer back. Berechnung advances the clocks t and tblink, which Bedienung uses for
 * step timing and a blink flag. AntriebVtable turns native object pointers into callable delegates
 * for the Sibbling array. The static Ex methods expose two variants, and the second is bound to
 * the most recently created first one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using ZusiCLIProject.FileLibrary.Zusi3;
using static ZusiCLIProject.FileLibrary.Zusi3.NativeMethods;

namespace ZusiCLIProject.EntryPoints
{
    [SupportedOSPlatform("windows")]
    public class FahrzeugAntrieb111 : IFahrzeugAntrieb
    {
        /// <summary>
        /// Target notch, kept between 0 and 28 while Schub is set; otherwise it follows the notch
        /// sum rounded by Math.Round, which rounds halves to even (2.5 gives 2), so stepping
        /// resumes from the current position.
        /// </summary>
        private int fahrstufesoll = 0;
        /// <summary>
        /// Time on the t clock before which no further notch step is taken; each step sets it to t
        /// + 0.5, so the notch changes at most once per half second.
        /// </summary>
        private double tschaltblocktime = 0;
        /// <summary>
        /// Accumulated simulation time, advanced only by Berechnung.
        /// </summary>
        private double t = 0;
        /// <summary>
        /// Blink phase: it grows in Berechnung and loses 1 in Bedienung once above 1, so it cycles
        /// between about 0 and 1; the flag at offset 392 is 1f while it exceeds 0.5.
        /// </summary>
        private double tblink = 0;
        private bool fahrstufeWirdGelesen = false;
        /// <summary>
        /// Address stored by SetPointerToStackPointerEx; it is static, so every instance shares it,
        /// and it is read through StackPointer.
        /// </summary>
        private static IntPtr PointerToStackPointer;
        public byte Antriebstyp => 7;

        public void Bedienung(AntriebsRenderModus antriebsRenderModus, nint fstProtokoll, float sp)
        {
            // Only the Test and Echt render modes touch the record; any other mode leaves it
            // unchanged.
            if (antriebsRenderModus != AntriebsRenderModus.Test && antriebsRenderModus != AntriebsRenderModus.Echt)
                return;
            // The record is copied out whole, edited in this buffer and copied back at the end;
            // all offsets below index this 416-byte copy.
            byte[] fstProt_ = new byte[416];
            Marshal.Copy(fstProtokoll, fstProt_, 0, fstProt_.Length);
            byte Typ = fstProt_[32];
            byte Schub = fstProt_[56];
            float Fstufe = BitConverter.ToSingle(fstProt_, 36);
            float Rheost = BitConverter.ToSingle(fstProt_, 60);

            // Starts from the negated own Fahrstufe, then adds each Sibbling's reported notch; the
            // rounded result seeds fahrstufesoll while Schub is off.
            float sFahrstufe = -Fahrstufe;
            foreach (var fzg in Sibbling)
            {
                sFahrstufe += fzg.Key.fFahrstufe(fzg.Value);
            }
            if (tblink > 1)
                tblink--;
            if (Schub != 0)
            {
                // The target force scales with Rheost; e.g. Rheost 0.5 gives 35000, and a summed
                // Sibbling Antriebskraft of 50000 exceeds soll + 10000 = 45000, so the notch steps
                // down by one.
                float soll = Rheost * 70000f;
                float vorne = 0;
                foreach (var fzg in Sibbling)
                {
                    vorne += fzg.Key.fAntriebskraft(fzg.Value);
                }
                // The incoming Schub request is consumed: the record goes back as Typ 1 with Schub
                // and Rheost cleared, so only Fstufe carries the computed notch.
                Schub = 0;
                Typ = 1;
                Rheost = 0;

                // While the half-second block is active the notch is held. Outside it, a band of
                // ±10000 around soll prevents stepping on small deviations. Each step is clamped
                // to 0..28 and written as a fraction of 28 (notch 14 gives 0.5).
                if (tschaltblocktime > t)
                    Fstufe = fahrstufesoll / 28f;
                else
                if (soll + 10000 < vorne)
                {
                    fahrstufesoll = Math.Max(0, fahrstufesoll - 1);
                    tschaltblocktime = t + 0.5;
                    Fstufe = fahrstufesoll / 28f;
                }
                else
                if (soll - 10000 > vorne)
                {
                    fahrstufesoll = Math.Min(28, fahrstufesoll + 1);
                    tschaltblocktime = t + 0.5;
                    Fstufe = fahrstufesoll / 28f;
                }
                else
                    Fstufe = fahrstufesoll / 28f;

            }
            else
                fahrstufesoll = (int)Math.Round(sFahrstufe);


            // Writing an int 0 first clears all four bytes at 32 and at 56, so in each field only
            // the single byte set next can be non-zero.
            BitConverter.GetBytes(0).CopyTo(fstProt_, 32);
            BitConverter.GetBytes(0).CopyTo(fstProt_, 56);
            fstProt_[32] = Typ;
            fstProt_[56] = Schub;
            BitConverter.GetBytes(Fstufe).CopyTo(fstProt_, 36);
            BitConverter.GetBytes(Rheost).CopyTo(fstProt_, 60);
            if (tblink > .5)
                BitConverter.GetBytes(1f).CopyTo(fstProt_, 392);
            else
                BitConverter.GetBytes(0f).CopyTo(fstProt_, 392);

            // The Oberstrom written at 396 is the sum of every Sibbling's fOberstrom; this drive
            // adds nothing of its own.
            float oberstrom = 0;
            foreach (var fzg in Sibbling)
            {
                oberstrom += fzg.Key.fOberstrom(fzg.Value);
            }
            BitConverter.GetBytes(oberstrom).CopyTo(fstProt_, 396);


            // Copying back the full buffer also rewrites every byte this method did not change,
            // using the values read at entry.
            Marshal.Copy(fstProt_, 0, fstProtokoll, fstProt_.Length);
        }



        public void Berechnung(double deltaT, AntriebsRenderModus antriebsRenderModus, nint mehrfachtraktionsdaten)
        {
            // Berechnung only advances the clocks; the notch logic runs in Bedienung.
            t += deltaT;
            tblink += deltaT;
        }


        public void VorspanntraktionsdatenSetzen(float sp, float sollLeistungNormiert)
        {
        }

        public void Nullstellungszwang()
        {
        }

        public byte Hauptschalterzustand { get; set; }
        /// <summary>
        /// Apart from Fahrstufe, the reported traction values are fixed at zero, so this drive adds
        /// no force or current of its own.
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
        /// <summary>
        /// fahrstufeWirdGelesen guards against re-entry: if a vehicle's fFahrstufe calls back into
        /// this getter, the inner call returns 0 instead of recursing without end.
        /// </summary>
        public float Fahrstufe
        {
            get
            {
                if (fahrstufeWirdGelesen)
                    return 0;
                fahrstufeWirdGelesen = true;
                float sFahrstufe = 0;
                // With no Sibbling set the getter returns 0; the flag is cleared before returning
                // so that later reads work.
                if (Sibbling is not null)
                {
                    foreach (var fzg in Sibbling)
                    {
                        sFahrstufe += fzg.Key.fFahrstufe(fzg.Value);
                    }
                }
                fahrstufeWirdGelesen = false;


                return sFahrstufe;

            }
        }



        public float ZylSolldruck => 0;
        public bool FahrstufeIst0 => true;
        public bool NullstellungszwangAktiv => false;

        public bool HasHauptschalterausloesungWgOLEnde(Fahrleitungstyp fahrlTyp, float spannungsfaktor) => false;
        public bool HasHauptschalterausloesungWgOberstrom => false;
        public bool HauptschalterDrin => true;
        public bool DieselmotorLaeuft => true;


        /// <summary>
        /// Pairs each neighbouring native vehicle's method table with its object pointer. Bedienung
        /// iterates it without a null check, so it must be set before Bedienung runs in Test or
        /// Echt mode.
        /// </summary>
        public KeyValuePair<AntriebVtable, nint>[] Sibbling { get; set; }





        public static void InfoEx(IntPtr callerOrNull, Assembly assembly, int id)
        {
        }

        /// <summary>
        /// Reports two variants; VariantenNameEx names index 0 Test1 and every other index Test2.
        /// </summary>
        public static int AnzahlVariantenEx(IntPtr callerOrNull, Assembly assembly, int id)
        {
            return 2;
        }

        public static string VariantenNameEx(IntPtr callerOrNull, Assembly assembly, int id, int index)
        {
            if (index == 0)
                return "Test1";
            else
                return "Test2";
        }

        /// <summary>
        /// Index 0 creates the main drive and records it in LastCreated. Any other index creates a
        /// FahrzeugAntrieb111Suffix, whose constructor takes LastCreated as Parent, so index 0 must
        /// be activated first for the pair to link.
        /// </summary>
        public static IFahrzeugAntrieb VarianteAktivierenEx(IntPtr callerOrNull, Assembly assembly, int id, int index)
        {
            if (index == 0)
            {
                LastCreated = new FahrzeugAntrieb111();
                return LastCreated;
            }
            else
                return new FahrzeugAntrieb111Suffix();
        }

        public static FahrzeugAntrieb111 LastCreated { get; set; }







        public static void SetPointerToStackPointerEx(IntPtr callerOrNull, Assembly assembly, int id, IntPtr sp)
        {
            PointerToStackPointer = sp;
        }

        /// <summary>
        /// Dereferences the stored address to get a pointer-sized value, reading 4 or 8 bytes
        /// according to IntPtr.Size; it returns zero until SetPointerToStackPointerEx has stored a
        /// non-zero address.
        /// </summary>
        public static IntPtr StackPointer
        {
            get
            {
                if (PointerToStackPointer == IntPtr.Zero)
                    return IntPtr.Zero;
                if (IntPtr.Size == 4)
                {
                    byte[] pointerbytes = new byte[4];
                    Marshal.Copy(PointerToStackPointer, pointerbytes, 0, pointerbytes.Length);
                    return new IntPtr(BitConverter.ToInt32(pointerbytes, 0));
                }
                else if (IntPtr.Size == 8)
                {
                    byte[] pointerbytes = new byte[8];
                    Marshal.Copy(PointerToStackPointer, pointerbytes, 0, pointerbytes.Length);
                    return new IntPtr(BitConverter.ToInt64(pointerbytes, 0));
                }
                else
                {
                    throw new PlatformNotSupportedException();
                }
            }
        }

        /// <summary>
        /// Input snapshot for Generate's limit check: currents, voltage, forces and switch states.
        /// </summary>
        public struct GrenzwertueberwachungEin
        {
            public float ImotIst { get; set; }
            public float IoberIst { get; set; }
            public float Fist { get; set; }
            public float UmotIst { get; set; }
            public float FsollZ { get; set; }
            public float FsollAFB { get; set; }
            public bool Faktiv { get; set; }
            public bool FahrschalterAuf { get; set; }
            public bool FahrschalterAb { get; set; }
            public bool Stoerschalter { get; set; }
            public bool Schleuderschutzkipptaster { get; set; }
            public bool KsAnfahrUeberwachung { get; set; }
            public bool MotorstromdiffSchleudern { get; set; }
        }
        public struct GrenzwertueberwachungAus
        {
            public bool AbSchuetz { get; set; }
            public bool AufSchuetz { get; set; }
            public bool Schleuderschutzbremse { get; set; }
            public bool LMAnfahrueberwachung { get; set; }
            public bool LMFunktionsbereit { get; set; }

            /// <summary>
            /// Maps one input snapshot to contactor and indicator outputs; it keeps no state, so
            /// each result depends only on its input.
            /// </summary>
            public static GrenzwertueberwachungAus Generate(GrenzwertueberwachungEin input)
            {
                GrenzwertueberwachungAus ret = new();
                ret.LMFunktionsbereit = input.KsAnfahrUeberwachung;
                // The current limit falls with the absolute motor voltage: 3500 below 150, linear
                // to 3200 at 300 and to 2900 at 450, then 2900; e.g. 225 gives (225 - 300) / 150 *
                // -300 + 3200 = 3350.
                var imaxlerp = Math.Abs(input.UmotIst) < 150 ? 3500 : Math.Abs(input.UmotIst) < 300 ? (Math.Abs(input.UmotIst) - 300) / 150 * -300 + 3200 : Math.Abs(input.UmotIst) < 450 ? (Math.Abs(input.UmotIst) - 450) / 150 * -300 + 2900 : 2900;

                bool AbErzwungen = false;
                bool AufGesperrt = false;
                // && binds tighter than ||, so Fist above FsollAFB forces Ab and locks Auf whether
                // or not Faktiv is set, while FsollZ counts only when Faktiv is true.
                if (input.ImotIst > imaxlerp
                    ||
                    input.Faktiv && input.Fist > input.FsollZ || input.Fist > input.FsollAFB)
                {
                    AbErzwungen = true;
                    AufGesperrt = true;
                }
                // Each quantity locks Auf at a lower level than it forces Ab (380 vs 420, 465 vs
                // 510, 3430 vs 3500), so upward stepping stops before a forced reduction begins.
                if (input.IoberIst > 420)
                    AbErzwungen = true;
                if (input.IoberIst > 380)
                    AufGesperrt = true;
                if (input.UmotIst > 510)
                    AbErzwungen = true;
                if (input.UmotIst > 465)
                    AufGesperrt = true;
                if (input.ImotIst > 3500)
                    AbErzwungen = true;
                if (input.ImotIst > 3430)
                    AufGesperrt = true;

                if (input.MotorstromdiffSchleudern)
                    AufGesperrt = true;

                // Stoerschalter suppresses the slip brake triggered by MotorstromdiffSchleudern,
                // but not the one from Schleuderschutzkipptaster.
                ret.Schleuderschutzbremse = input.MotorstromdiffSchleudern && !input.Stoerschalter || input.Schleuderschutzkipptaster;


                // Stoerschalter overrides both the Auf lock and the forced Ab, but a
                // FahrschalterAb request always sets AbSchuetz.
                ret.AufSchuetz = ((input.FahrschalterAuf || input.Faktiv) && (!AufGesperrt || input.Stoerschalter));

                ret.AbSchuetz = input.FahrschalterAb || ((AbErzwungen && !input.Stoerschalter));


                // LMAnfahrueberwachung is true when KsAnfahrUeberwachung is off or Stoerschalter
                // is on; LMFunktionsbereit simply mirrors KsAnfahrUeberwachung.
                ret.LMAnfahrueberwachung = !input.KsAnfahrUeberwachung || input.Stoerschalter;

                return ret;
            }
        }




        /// <summary>
        /// Wraps float-returning methods from a native object's method table as delegates, each
        /// taking the object pointer as its argument.
        /// </summary>
        public class AntriebVtable
        {
            public GetFloat fAntriebskraft { get; set; }
            public GetFloat fFahrstufe { get; set; }
            public GetFloat fMotormoment { get; set; }
            public GetFloat fMotorlast { get; set; }
            public GetFloat fZylSolldruck { get; set; }
            public GetFloat fMotordrehzahl { get; set; }
            public GetFloat fMotorstrom { get; set; }
            public GetFloat fMotorspannung { get; set; }

            public GetFloat fOberstrom { get; set; }

            public delegate float GetFloat(IntPtr thisptr);


            /// <summary>
            /// Cache keyed by method-table address, so delegates are built once per table and
            /// shared by every object that uses it.
            /// </summary>
            public static Dictionary<IntPtr, AntriebVtable> ExistingTables { get; set; } = new();


            public static AntriebVtable GetByThisptr(IntPtr thisptr)
            {
                // Only 64-bit processes are handled, since the object header and table slots are
                // read as 8-byte pointers.
                if (IntPtr.Size != 8)
                    throw new PlatformNotSupportedException();
                byte[] thisptr_ = new byte[8];

                Marshal.Copy(thisptr, thisptr_, 0, thisptr_.Length);
                // The first 8 bytes of the object hold its method-table address.
                IntPtr vtable = new IntPtr(BitConverter.ToInt64(thisptr_, 0));

                if (ExistingTables.TryGetValue(vtable, out AntriebVtable ret))
                    return ret;
                else
                {
                    var ret_ = new AntriebVtable();
                    // On a cache miss, 544 bytes of the table are copied and each delegate is
                    // taken from a fixed byte offset within that copy.
                    byte[] vtable_ = new byte[544];
                    Marshal.Copy(vtable, vtable_, 0, vtable_.Length);
                    ret_.fAntriebskraft = Marshal.GetDelegateForFunctionPointer<GetFloat>(new IntPtr(BitConverter.ToInt64(vtable_, 448)));
                    ret_.fFahrstufe = Marshal.GetDelegateForFunctionPointer<GetFloat>(new IntPtr(BitConverter.ToInt64(vtable_, 528)));
                    ret_.fMotormoment = Marshal.GetDelegateForFunctionPointer<GetFloat>(new IntPtr(BitConverter.ToInt64(vtable_, 512)));
                    ret_.fMotorlast = Marshal.GetDelegateForFunctionPointer<GetFloat>(new IntPtr(BitConverter.ToInt64(vtable_, 456)));
                    ret_.fZylSolldruck = Marshal.GetDelegateForFunctionPointer<GetFloat>(new IntPtr(BitConverter.ToInt64(vtable_, 536)));
                    ret_.fMotordrehzahl = Marshal.GetDelegateForFunctionPointer<GetFloat>(new IntPtr(BitConverter.ToInt64(vtable_, 504)));
                    ret_.fMotorstrom = Marshal.GetDelegateForFunctionPointer<GetFloat>(new IntPtr(BitConverter.ToInt64(vtable_, 472)));
                    ret_.fMotorspannung = Marshal.GetDelegateForFunctionPointer<GetFloat>(new IntPtr(BitConverter.ToInt64(vtable_, 480)));
                    ret_.fOberstrom = Marshal.GetDelegateForFunctionPointer<GetFloat>(new IntPtr(BitConverter.ToInt64(vtable_, 464)));
                    ExistingTables.Add(vtable, ret_);
                    return ret_;
                }

            }

            /// <summary>
            /// Returns one pair per pointer, in the same order; an empty input gives an empty
            /// array.
            /// </summary>
            public static KeyValuePair<AntriebVtable, nint>[] GetFzgeByThisptrs(nint[] thisptrs)
            {
                var ret = new KeyValuePair<AntriebVtable, nint>[thisptrs.Length];
                for (int i = 0; i < thisptrs.Length; i++)
                {
                    ret[i] = new(GetByThisptr(thisptrs[i]), thisptrs[i]);
                }
                return ret;
            }
        }
    }
}
