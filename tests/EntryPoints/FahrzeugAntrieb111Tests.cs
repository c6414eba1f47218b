/*
 * Drives the 111 drive plugin through its exported entry points and a zeroed 416-byte record, in
 * the order Berechnung then Bedienung per frame. Consist activates variant 0 and links it to three
 * objects whose function tables answer float queries by name. The second object reports a given
 * notch plus the force held in vorneKraft, which is read at each call, so tests can change it
 * between frames. Frame writes the thrust flag and rheostat value into the record, runs one frame
 * with 0.1 as the time argument and returns selected record fields. Further tests cover the
 * variant list, the host's stack-pointer cell, function-table caching and the limit monitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ZusiCLIProject.EntryPoints;
using ZusiCLIProject.Stubs;
using Xunit;
using static ZusiCLIProject.FileLibrary.Zusi3.NativeMethods;

namespace ZusiCLIProject.Tests.EntryPoints
{
    /// <summary>
    /// The consist is set up as the simulator does it: native-style objects whose function tables
    /// return each vehicle's values, read through the drive's own AntriebVtable.
    /// </summary>
    public sealed class FahrzeugAntrieb111Tests : IDisposable
    {
        /// <summary>
        /// Record read and written by Bedienung; xUnit builds a new instance per test, so each test
        /// gets its own record, freed in Dispose.
        /// </summary>
        private readonly IntPtr record = Marshal.AllocHGlobal(416);
        /// <summary>
        /// Force reported by the second vehicle; tests change it between frames to see how the
        /// notch reacts.
        /// </summary>
        private float vorneKraft = 20000f;

        public FahrzeugAntrieb111Tests()
        {
            // AllocHGlobal does not clear memory, so the record is zeroed before the first frame.
            Marshal.Copy(new byte[416], 0, record, 416);
        }

        public void Dispose() => Marshal.FreeHGlobal(record);

        private FahrzeugAntrieb111 Consist(float otherNotch)
        {
            var drive = (FahrzeugAntrieb111)FahrzeugAntrieb111.VarianteAktivierenEx(IntPtr.Zero, typeof(FahrzeugAntrieb111).Assembly, 0, 0);
            Type getFloat = typeof(FahrzeugAntrieb111.AntriebVtable.GetFloat);
            // The first vehicle answers Fahrstufe with the drive's current notch at query time;
            // any other name reads 0.
            IntPtr self = PluginHost.NativeObject(getFloat, name => name == "Fahrstufe" ? drive.Fahrstufe : 0f);
            // The second vehicle supplies the given notch, the force from vorneKraft and a line
            // current of 120; the third supplies only a line current of 30.
            IntPtr other = PluginHost.NativeObject(getFloat, name => name == "Fahrstufe" ? otherNotch : name == "Antriebskraft" ? vorneKraft : name == "Oberstrom" ? 120f : 0f);
            IntPtr third = PluginHost.NativeObject(getFloat, name => name == "Oberstrom" ? 30f : 0f);
            drive.Sibbling = FahrzeugAntrieb111.AntriebVtable.GetFzgeByThisptrs(new[] { self, other, third });
            return drive;
        }

        private float[] Frame(FahrzeugAntrieb111 drive, bool schub, float rheostat, AntriebsRenderModus mode = AntriebsRenderModus.Echt)
        {
            // Byte 56 holds the thrust flag and offset 60 the rheostat float; both are written
            // before Berechnung and Bedienung run.
            Marshal.WriteByte(record, 56, (byte)(schub ? 1 : 0));
            Marshal.Copy(BitConverter.GetBytes(rheostat), 0, record + 60, 4);
            drive.Berechnung(0.1, mode, IntPtr.Zero);
            drive.Bedienung(mode, record, 0);
            byte[] r = new byte[416];
            Marshal.Copy(record, r, 0, 416);
            // Result layout: [0] byte 32; [1] float at 36 times 28, so 0.5 reads as notch 14; [2]
            // byte 56; [3] float at 60; [4] and [5] floats at 392 and 396.
            return new[] { r[32], BitConverter.ToSingle(r, 36) * 28f, r[56], BitConverter.ToSingle(r, 60), BitConverter.ToSingle(r, 392), BitConverter.ToSingle(r, 396) };
        }

        [Fact]
        public void Variants_MainDriveAndCompanionLinkedToIt()
        {
            var asm = typeof(FahrzeugAntrieb111).Assembly;
            // Index 0 is the main drive; index 1 is a companion whose Parent is the main object
            // activated here.
            Assert.Equal(2, FahrzeugAntrieb111.AnzahlVariantenEx(IntPtr.Zero, asm, 0));
            Assert.Equal(new[] { "Test1", "Test2" }, new[] { 0, 1 }.Select(i => FahrzeugAntrieb111.VariantenNameEx(IntPtr.Zero, asm, 0, i)));
            IFahrzeugAntrieb main = FahrzeugAntrieb111.VarianteAktivierenEx(IntPtr.Zero, asm, 0, 0);
            var suffix = Assert.IsType<FahrzeugAntrieb111Suffix>(FahrzeugAntrieb111.VarianteAktivierenEx(IntPtr.Zero, asm, 0, 1));
            Assert.Same(main, suffix.Parent);
            Assert.Equal(7, suffix.Antriebstyp);
            Assert.True(suffix.FahrstufeIst0 && suffix.HauptschalterDrin && !suffix.NullstellungszwangAktiv);
            Assert.Equal(0f, suffix.Fahrstufe + suffix.Antriebskraft + suffix.GetMaxAntriebskraft(10));
        }

        [Fact]
        public void StackPointer_IsReadFromTheCellTheHostHandsOver()
        {
            var asm = typeof(FahrzeugAntrieb111).Assembly;
            IntPtr stack = Marshal.AllocHGlobal(0x40), cell = Marshal.AllocHGlobal(IntPtr.Size);
            try
            {
                // A zero cell leaves StackPointer at zero; a non-zero cell is dereferenced, so
                // StackPointer becomes the address stored in the cell, not the cell's own address.
                FahrzeugAntrieb111.SetPointerToStackPointerEx(IntPtr.Zero, asm, 0, IntPtr.Zero);
                Assert.Equal(IntPtr.Zero, FahrzeugAntrieb111.StackPointer);
                Marshal.WriteIntPtr(cell, stack);
                FahrzeugAntrieb111.SetPointerToStackPointerEx(IntPtr.Zero, asm, 0, cell);
                Assert.Equal(stack, FahrzeugAntrieb111.StackPointer);
                Assert.Equal(0f, new FahrzeugAntrieb111Suffix().Oberstrom);
            }
            finally
            {
                // StackPointer is static, so it is reset before its memory is freed; otherwise
                // later tests would see a freed address.
                FahrzeugAntrieb111.SetPointerToStackPointerEx(IntPtr.Zero, asm, 0, IntPtr.Zero);
                Marshal.FreeHGlobal(cell);
                Marshal.FreeHGlobal(stack);
            }
        }

        [Fact]
        public void Bedienung_StepsTheNotchOncePerHalfSecondTowardsTheDemandedForce()
        {
            FahrzeugAntrieb111 drive = Consist(0);
            // At 0.1 per frame, the rounded notch reaches 1 at frame 1, 2 at frame 6 and 3 at
            // frame 12, about one step per half second.
            var frames = Enumerable.Range(0, 12).Select(_ => Frame(drive, true, 0.5f)).ToList();

            // Byte 32 stays 1, Bedienung clears the thrust flag and rheostat in 56 and 60 to 0,
            // and offset 396 holds 150 throughout.
            Assert.All(frames, f => Assert.Equal(new[] { 1f, 0f, 0f, 150f }, new[] { f[0], f[2], f[3], f[5] }));
            Assert.Equal(new[] { 1f, 1f, 1f, 1f, 1f, 2f, 2f, 2f, 2f, 2f, 2f, 3f }, frames.Select(f => (float)Math.Round(f[1])));
            // Offset 392 is 1 in some frames and 0 in others, so it pulses rather than staying
            // set.
            Assert.Contains(frames, f => f[4] == 1f);
            Assert.Contains(frames, f => f[4] == 0f);
        }

        [Fact]
        public void Bedienung_WithoutThrustTakesTheOtherVehiclesNotchAndStepsOnFromThere()
        {
            FahrzeugAntrieb111 drive = Consist(5.4f);
            // Without thrust, byte 32 stays 0 and the rheostat 0.5 remains in the record; the next
            // frame with thrust starts from the other vehicle's 5.4 and rounds to 6.
            float[] idle = Frame(drive, false, 0.5f);
            Assert.Equal(new[] { 0f, 0f, 0f, 0.5f }, idle.Take(4));
            Assert.Equal(6f, (float)Math.Round(Frame(drive, true, 0.5f)[1]));
        }

        [Fact]
        public void Bedienung_HoldsInsideTheBandAndClampsAt0And28()
        {
            FahrzeugAntrieb111 drive = Consist(0);
            // Both just below and just above 35000 + 10000 the notch stays 0, the second case over
            // six frames, so it never goes below zero.
            vorneKraft = 35000f + 9999f;
            Assert.Equal(0f, Frame(drive, true, 0.5f)[1]);
            vorneKraft = 35000f + 10001f;
            for (int i = 0; i < 6; i++) Assert.Equal(0f, Frame(drive, true, 0.5f)[1]);

            drive = Consist(27f);
            vorneKraft = 0f;
            // One frame without thrust first takes over the other vehicle's notch 27; with full
            // rheostat and no opposing force, the notch then climbs to 28 and stays there.
            Frame(drive, false, 1f);
            var notches = Enumerable.Range(0, 20).Select(_ => Frame(drive, true, 1f)[1]).ToList();
            Assert.Equal(28f, notches.Max(), 3);
            Assert.Equal(28f, notches.Last(), 3);
        }

        [Fact]
        public void Bedienung_LeavesTheRecordAloneInListModes()
        {
            FahrzeugAntrieb111 drive = Consist(0);
            foreach (var mode in new[] { AntriebsRenderModus.arm_UebergangAufListe, AntriebsRenderModus.arm_ImmerAusfuehren })
                Assert.Equal(new[] { 0f, 0f, 1f, 0.5f, 0f, 0f }, Frame(drive, true, 0.5f, mode));
            // Test mode sets byte 32 to 1, as Echt does.
            Assert.Equal(1f, Frame(drive, true, 0.5f, AntriebsRenderModus.Test)[0]);
        }

        [Fact]
        public void GetByThisptr_ReadsEachFunctionTableOnce()
        {
            Type getFloat = typeof(FahrzeugAntrieb111.AntriebVtable.GetFloat);
            IntPtr a = PluginHost.NativeObject(getFloat, name => name == "Motorstrom" ? 7f : 1f);
            IntPtr b = Marshal.AllocHGlobal(IntPtr.Size);
            // b is a second object whose first word points to a's function table, so it receives
            // the same cached wrapper; c has its own table and gets a different one.
            Marshal.WriteIntPtr(b, Marshal.ReadIntPtr(a));
            IntPtr c = PluginHost.NativeObject(getFloat, name => 2f);
            var vt = FahrzeugAntrieb111.AntriebVtable.GetByThisptr(a);
            Assert.Same(vt, FahrzeugAntrieb111.AntriebVtable.GetByThisptr(b));
            Assert.NotSame(vt, FahrzeugAntrieb111.AntriebVtable.GetByThisptr(c));
            // Only Motorstrom answers 7, so the first delegate reaches the Motorstrom slot and
            // each of the others a different name.
            Assert.Equal(new[] { 7f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f }, new[] { vt.fMotorstrom(a), vt.fAntriebskraft(a), vt.fMotorlast(a), vt.fOberstrom(a), vt.fMotorspannung(a), vt.fMotordrehzahl(a), vt.fMotormoment(a), vt.fFahrstufe(a), vt.fZylSolldruck(a) });
        }

        [Fact]
        public void Grenzwertueberwachung_LowerThresholdBlocksUpHigherForcesDownFaultSwitchOverrides()
        {
            // Run fills the monitor input with the given line current, motor voltage and motor
            // current, the controller switched up, very high demanded forces and startup
            // monitoring on, then evaluates it once.
            FahrzeugAntrieb111.GrenzwertueberwachungAus Run(float iober, float umot, float imot, bool stoer = false, bool schleudern = false, bool kipp = false) =>
                FahrzeugAntrieb111.GrenzwertueberwachungAus.Generate(new FahrzeugAntrieb111.GrenzwertueberwachungEin()
                { IoberIst = iober, UmotIst = umot, ImotIst = imot, FahrschalterAuf = true, FsollAFB = 1e9f, FsollZ = 1e9f, Stoerschalter = stoer, MotorstromdiffSchleudern = schleudern, Schleuderschutzkipptaster = kipp, KsAnfahrUeberwachung = true });

            // Limits seen in these cases: line current 400 blocks stepping up and 430 forces
            // stepping down; voltage 480 blocks and 520 forces down; at voltage 225, motor current
            // 3351 blocks but 3349 does not; at voltage 500, 2901 forces down; and 3450 blocks
            // even at voltage 100.
            Assert.True(Run(100, 100, 100).AufSchuetz);
            Assert.False(Run(100, 100, 100).AbSchuetz);
            Assert.False(Run(400, 100, 100).AufSchuetz);
            Assert.False(Run(400, 100, 100).AbSchuetz);
            Assert.True(Run(430, 100, 100).AbSchuetz);
            Assert.False(Run(100, 480, 100).AufSchuetz);
            Assert.True(Run(100, 520, 100).AbSchuetz);
            Assert.False(Run(100, 225, 3351).AufSchuetz);
            Assert.True(Run(100, 225, 3349).AufSchuetz);
            Assert.True(Run(100, 500, 2901).AbSchuetz);
            Assert.False(Run(100, 100, 3450).AufSchuetz);
            // With the fault switch on, a line current of 430 still allows stepping up and no
            // longer forces stepping down.
            Assert.True(Run(430, 100, 100, stoer: true).AufSchuetz);
            Assert.False(Run(430, 100, 100, stoer: true).AbSchuetz);

            // A motor-current difference engages the slip brake and blocks stepping up; the fault
            // switch suppresses that brake unless Schleuderschutzkipptaster is also set.
            Assert.True(Run(100, 100, 100, schleudern: true).Schleuderschutzbremse);
            Assert.False(Run(100, 100, 100, schleudern: true).AufSchuetz);
            Assert.False(Run(100, 100, 100, stoer: true, schleudern: true).Schleuderschutzbremse);
            Assert.True(Run(100, 100, 100, stoer: true, kipp: true).Schleuderschutzbremse);
            // LMAnfahrueberwachung lights only when the fault switch is on, while
            // LMFunktionsbereit is on in the normal case.
            Assert.True(Run(100, 100, 100).LMFunktionsbereit);
            Assert.False(Run(100, 100, 100).LMAnfahrueberwachung);
            Assert.True(Run(100, 100, 100, stoer: true).LMAnfahrueberwachung);
        }
    }
}
