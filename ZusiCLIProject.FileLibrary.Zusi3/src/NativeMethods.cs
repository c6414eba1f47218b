using System;

namespace ZusiCLIProject.FileLibrary.Zusi3
{
    /// <summary>
    /// Types that the simulator and its traction plug-ins share.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// The mode in which the simulator calls a drive.
        /// </summary>
        public enum AntriebsRenderModus
        {
            Test,
            Echt,
            arm_UebergangAufListe,
            arm_ImmerAusfuehren
        }

        /// <summary>
        /// The kind of overhead line a vehicle runs under.
        /// </summary>
        public enum Fahrleitungstyp
        {
        }

        /// <summary>
        /// A drive that the simulator loads from a plug-in DLL into a vehicle and calls each frame.
        /// </summary>
        public interface IFahrzeugAntrieb
        {
            byte Antriebstyp { get; }
            void Bedienung(AntriebsRenderModus antriebsRenderModus, IntPtr fstProtokoll, float sp);
            void Berechnung(double deltaT, AntriebsRenderModus antriebsRenderModus, IntPtr mehrfachtraktionsdaten);
            void VorspanntraktionsdatenSetzen(float sp, float sollLeistungNormiert);
            void Nullstellungszwang();
            byte Hauptschalterzustand { get; set; }
            float GetMaxAntriebskraft(float sp);
            float Antriebskraft { get; }
            float AntriebskraftSollNormiert { get; }
            float Motorstrom { get; }
            float Motorspannung { get; }
            int Achsen { get; }
            float SollZugkraft { get; }
            float Motordrehzahl { get; }
            float Motormoment { get; }
            float Motorlast { get; }
            float Fahrstufe { get; }
            float ZylSolldruck { get; }
            bool FahrstufeIst0 { get; }
            bool NullstellungszwangAktiv { get; }
            bool HasHauptschalterausloesungWgOLEnde(Fahrleitungstyp fahrlTyp, float spannungsfaktor);
            bool HasHauptschalterausloesungWgOberstrom { get; }
            bool HauptschalterDrin { get; }
            bool DieselmotorLaeuft { get; }
        }
    }
}
