/*
 * Second variant of the 111 drive. It is tied at construction to the FahrzeugAntrieb111 most
 * recently created, leaves the control record untouched, and reports zero for every force, current
 * and notch value.
 */
using System;
using static ZusiCLIProject.FileLibrary.Zusi3.NativeMethods;

namespace ZusiCLIProject.EntryPoints
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class FahrzeugAntrieb111Suffix : IFahrzeugAntrieb
    {

        /// <summary>
        /// Parent is whatever LastCreated holds at construction; if no index-0 variant was
        /// activated before, it is null, and later activations do not update it.
        /// </summary>
        public FahrzeugAntrieb111Suffix()
        {
            Parent = FahrzeugAntrieb111.LastCreated;
        }
        public FahrzeugAntrieb111 Parent { get; private set; }
        public byte Antriebstyp => 7;

        /// <summary>
        /// Bedienung and Berechnung are empty, so this variant neither edits the control record nor
        /// tracks time.
        /// </summary>
        public void Bedienung(AntriebsRenderModus antriebsRenderModus, nint fstProtokoll, float sp)
        {

        }

        public void Berechnung(double deltaT, AntriebsRenderModus antriebsRenderModus, nint mehrfachtraktionsdaten)
        {

        }

        public void VorspanntraktionsdatenSetzen(float sp, float sollLeistungNormiert)
        {

        }

        public void Nullstellungszwang()
        {
        }

        public byte Hauptschalterzustand { get; set; }
        public float GetMaxAntriebskraft(float sp) => 0;
        public float Antriebskraft => 0;
        public float AntriebskraftSollNormiert => 0;
        public float Oberstrom
        {
            get
            {
                // Returns 0 without reading memory until a non-zero stack pointer address has been
                // set.
                if (FahrzeugAntrieb111.StackPointer == IntPtr.Zero)
                    return 0;
                var sp_ = new byte[0x3c];
                System.Runtime.InteropServices.Marshal.Copy(FahrzeugAntrieb111.StackPointer, sp_, 0, sp_.Length);

                return 0;
            }
        }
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

        public bool HasHauptschalterausloesungWgOLEnde(Fahrleitungstyp fahrlTyp, float spannungsfaktor) => false;
        public bool HasHauptschalterausloesungWgOberstrom => false;
        public bool HauptschalterDrin => true;
        public bool DieselmotorLaeuft => true;
    }
}
