/*
 * Checks the 141 sound plugin, which writes a trigger at record offset 392 and a volume at 396
 * when the linked vehicle's notch changes. Drive verifies that there is one variant with its name,
 * activates it, and links it to one object that reads its notch and line current from the notch
 * and oberstrom fields at query time. Frame runs Berechnung then Bedienung and returns both
 * floats.
 */
using System;
using System.Runtime.InteropServices;
using ZusiCLIProject.EntryPoints;
using ZusiCLIProject.Stubs;
using Xunit;
using static ZusiCLIProject.FileLibrary.Zusi3.NativeMethods;

namespace ZusiCLIProject.Tests.EntryPoints
{
    public sealed class FahrzeugAntrieb141Tests : IDisposable
    {
        private readonly IntPtr record = Marshal.AllocHGlobal(416);
        private float notch = 3f;
        private float oberstrom = 100f;

        public FahrzeugAntrieb141Tests()
        {
            Marshal.Copy(new byte[416], 0, record, 416);
        }

        public void Dispose() => Marshal.FreeHGlobal(record);

        private FahrzeugAntrieb141 Drive()
        {
            var asm = typeof(FahrzeugAntrieb141).Assembly;
            Assert.Equal(1, FahrzeugAntrieb141.AnzahlVariantenEx(IntPtr.Zero, asm, 0));
            Assert.Equal("Sound-Extension der 141", FahrzeugAntrieb141.VariantenNameEx(IntPtr.Zero, asm, 0, 0));
            var drive = (FahrzeugAntrieb141)FahrzeugAntrieb141.VarianteAktivierenEx(IntPtr.Zero, asm, 0, 0);
            IntPtr other = PluginHost.NativeObject(typeof(FahrzeugAntrieb141.AntriebVtable.GetFloat), name => name == "Fahrstufe" ? notch : name == "Oberstrom" ? oberstrom : 0f);
            drive.Sibbling = FahrzeugAntrieb141.AntriebVtable.GetFzgeByThisptrs(new[] { other });
            return drive;
        }

        private float[] Frame(FahrzeugAntrieb141 drive, AntriebsRenderModus mode = AntriebsRenderModus.arm_ImmerAusfuehren)
        {
            drive.Berechnung(0.1, mode, IntPtr.Zero);
            drive.Bedienung(mode, record, 0);
            // The two 32-bit values are read as raw integers and reinterpreted as floats.
            return new[] { BitConverter.ToSingle(BitConverter.GetBytes(Marshal.ReadInt32(record, 392)), 0), BitConverter.ToSingle(BitConverter.GetBytes(Marshal.ReadInt32(record, 396)), 0) };
        }

        [Fact]
        public void Bedienung_TriggersTheSoundWithARandomVolumeOnANotchChangeOnly()
        {
            FahrzeugAntrieb141 drive = Drive();
            // The first frame already counts as a change: trigger 1 with a volume between 0.02 and
            // 0.99.
            float[] changed = Frame(drive);
            Assert.Equal(1f, changed[0]);
            Assert.InRange(changed[1], 0.02f, 0.99f);
            // In the transition mode the trigger is cleared but the volume is kept; moving from 3
            // to 3.4 does not trigger, while moving to 4 does.
            Assert.Equal(new[] { 0f, changed[1] }, Frame(drive, AntriebsRenderModus.arm_UebergangAufListe));
            notch = 3.4f;
            Assert.Equal(new[] { 0f, changed[1] }, Frame(drive));
            notch = 4f;
            Assert.Equal(1f, Frame(drive)[0]);
        }

        [Fact]
        public void Bedienung_UsesAFixedVolumeUnderLowLineCurrentAndIgnoresOtherModes()
        {
            FahrzeugAntrieb141 drive = Drive();
            // At a line current of 0.4 the volume is the fixed 0.3; Echt and Test modes write
            // nothing at all.
            oberstrom = 0.4f;
            Assert.Equal(new[] { 0f, 0f }, Frame(drive, AntriebsRenderModus.Echt));
            Assert.Equal(new[] { 0f, 0f }, Frame(drive, AntriebsRenderModus.Test));
            Assert.Equal(new[] { 1f, 0.3f }, Frame(drive));
        }

        [Fact]
        public void GetByThisptr_SharesTheWrapperOfOneFunctionTable()
        {
            IntPtr a = PluginHost.NativeObject(typeof(FahrzeugAntrieb141.AntriebVtable.GetFloat), name => name == "ZylSolldruck" ? 4f : 0f);
            IntPtr b = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(b, Marshal.ReadIntPtr(a));
            // b copies a's table pointer, so both pairs share one wrapper, while each pair keeps
            // its own object pointer as Value.
            var pair = FahrzeugAntrieb141.AntriebVtable.GetFzgeByThisptrs(new[] { a, b });
            Assert.Same(pair[0].Key, pair[1].Key);
            Assert.Equal(b, pair[1].Value);
            Assert.Equal(4f, pair[1].Key.fZylSolldruck(b));
        }
    }
}
