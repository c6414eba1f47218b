/*
 * Checks the Zusi 3 route model against one shared in-memory route. Each test parses it with Read
 * and then checks one area: lookups, link resolution into other files, register collection, signal
 * animation counts, signal-image bit packing or UTM conversion. Tests that follow file links run
 * inside a TestFiles scope, so relative names resolve in a fresh temporary data directory.
 */
using System;
using System.IO;
using System.Linq;
using ZusiCLIProject.FileLibrary.Zusi3;
using Xunit;

namespace ZusiCLIProject.Tests.FileLibrary
{
    public class StreckeTests
    {
        /// <summary>
        /// Element 10 carries signal A and registers 4999 and 5000, element 11 has only
        /// counter-direction info with pos -1, and element 12 has registers 7000 and 0. Reference 7
        /// exists only in the neighbouring file.
        /// </summary>
        internal const string Route = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<Zusi>
<Info DateiTyp=""Strecke"" Version=""A.1""/>
<Strecke RekTiefe=""1"">
<Datei Dateiname=""Routes\Test\Land.ls3""/>
<UTM UTM_WE=""512"" UTM_NS=""5600"" UTM_Zone=""32"" UTM_Zone2=""U""/>
<ReferenzElemente ReferenzNr=""1"" StrElement=""10"" StrNorm=""1"" RefTyp=""2"" Info=""Sig A""/>
<ReferenzElemente ReferenzNr=""2"" StrElement=""11"" StrNorm=""0"" RefTyp=""4""/>
<StrElement Nr=""10"" spTrass=""33.3"" Fkt=""0"">
<g X=""0"" Y=""0"" Z=""0""/><b X=""100"" Y=""0"" Z=""0""/>
<InfoNormRichtung vMax=""27.78"" km=""1.5"" pos=""1"" Reg=""4999"">
<Signal SignalTyp=""10"" Signalname=""A"">
<SignalFrame><p X=""1"" Y=""2"" Z=""3""/><Datei Dateiname=""Signals\Test\Mast.ls3""/></SignalFrame>
<SignalFrame Animationen=""0""><Datei Dateiname=""""/></SignalFrame>
<MatrixEintrag Signalbild=""5"" MatrixGeschw=""0"" SignalID=""0""/>
</Signal>
</InfoNormRichtung>
<InfoGegenRichtung Reg=""5000""/>
<NachNorm Nr=""11""/>
</StrElement>
<StrElement Nr=""11""><g X=""100"" Y=""0"" Z=""0""/><b X=""100"" Y=""50"" Z=""0""/><InfoGegenRichtung km=""1.6"" pos=""-1"" Reg=""4999""/></StrElement>
<StrElement Nr=""12""><InfoNormRichtung Reg=""7000""/><InfoGegenRichtung Reg=""0""/></StrElement>
<Fahrstrasse FahrstrName=""A - B"" RglGgl=""1"" Laenge=""150"">
<FahrstrStart Ref=""1""/>
<FahrstrZiel Ref=""7""><Datei Dateiname=""Routes\Test\Nachbar.st3""/></FahrstrZiel>
</Fahrstrasse>
</Strecke>
</Zusi>";

        /// <summary>
        /// Parses through the Zusi root and returns the first Strecke; the stream is disposed on
        /// return.
        /// </summary>
        internal static Strecke Read(string xml)
        {
            using (Stream s = TestFiles.Xml(xml))
                return Zusi.Deserialize(s).Strecken[0];
        }

        [Fact]
        public void Strecke_ReadsThroughTheRootAndResolvesReferencesInThisAndLinkedFiles()
        {
            // The scope points DATENVERZEICHNISSE at the temporary folder, where the linked
            // Nachbar.st3 is written.
            using (var files = new TestFiles())
            {
                files.Write(@"Routes\Test\Nachbar.st3", "<Zusi><Strecke><ReferenzElemente ReferenzNr=\"7\" StrElement=\"3\" Info=\"Nachbar\"/></Strecke></Zusi>");
                Strecke str = Read(Route);
                Assert.Equal(@"Routes\Test\Land.ls3", str.LandschaftsDatei.Dateiname);
                Assert.Equal(3, str.Streckenelemente.Length);
                Assert.Equal(50f, str.Get_ElementById(11).BlueLocation.Y);
                Assert.Equal("A", str.Get_ElementById(10).GreenDirectionInfo.Signale[0].Signalname);
                // pos 1 reads as positive kilometring, pos -1 as negative.
                Assert.True(str.Get_ElementById(10).GreenDirectionInfo.KilometrierungPositiv);
                Assert.False(str.Get_ElementById(11).BlueDirectionInfo.KilometrierungPositiv);

                // Load binds each reference by its StrNorm: 1 selects element 10's
                // GreenDirectionInfo, 0 selects element 11's BlueDirectionInfo.
                Strecke.Referenz r1 = str.Get_ReferenzById(1), r2 = str.Get_ReferenzById(2);
                r1.Load(str);
                r2.Load(str);
                Assert.Same(str.Get_ElementById(10).GreenDirectionInfo, r1.Destination);
                Assert.Same(str.Get_ElementById(11).BlueDirectionInfo, r2.Destination);

                Strecke.Fahrstrasse fs = str.Fahrstrassen[0];
                // The start point resolves to this route's own Referenz object, the target Ref 7
                // to the file named in FahrstrZiel.
                fs.Startpunkte[0].Load(str);
                fs.Zielpunkte[0].Load(str);
                Assert.Same(r1, fs.Startpunkte[0].Destination);
                Assert.Equal("Nachbar", fs.Zielpunkte[0].Destination.Info);

                // After the file changes, a second Load keeps the earlier destination; only Reload
                // reads the file again.
                files.Write(@"Routes\Test\Nachbar.st3", "<Zusi><Strecke><ReferenzElemente ReferenzNr=\"7\" StrElement=\"3\" Info=\"geaendert\"/></Strecke></Zusi>");
                fs.Zielpunkte[0].Load(str);
                Assert.Equal("Nachbar", fs.Zielpunkte[0].Destination.Info);
                fs.Zielpunkte[0].Reload(str);
                Assert.Equal("geaendert", fs.Zielpunkte[0].Destination.Info);
            }
        }

        [Fact]
        public void Lookups_UseTheCacheAfterRefreshAndReportDuplicateNumbers()
        {
            Strecke str = Read(Route);
            Assert.Null(str.Get_ElementById(99));
            // Once the buffer is built, a longer element array stays invisible to lookups until
            // InvalidateBuffer marks it stale; the next lookup then rebuilds it.
            str.UpdateBufferIfInvalidated();
            Strecke.Element neu = new Strecke.Element() { Nummer = 99 };
            str.Streckenelemente = str.Streckenelemente.Concat(new[] { neu }).ToArray();
            Assert.Null(str.Get_ElementById(99));
            str.InvalidateBuffer();
            Assert.Same(neu, str.Get_ElementById(99));
            str.RefreshBuffer();
            Assert.Same(neu, str.Get_ElementById(99));
            Assert.Null(str.Get_ReferenzById(3));

            // A second element numbered 10 makes RefreshBuffer throw, and lookup of 10 still
            // yields the first one; duplicate reference numbers fail the same way.
            str.Streckenelemente = str.Streckenelemente.Concat(new[] { new Strecke.Element() { Nummer = 10 } }).ToArray();
            var ex = Assert.Throws<ArgumentException>(() => str.RefreshBuffer());
            Assert.Equal("Streckenelement 10 ist doppelt", ex.Message);
            Assert.Same(str.Streckenelemente[0], str.Get_ElementById(10));
            str.Referenzen = str.Referenzen.Concat(new[] { new Strecke.Referenz() { ReferenzNr = 2 } }).ToArray();
            Assert.Equal("Referenz 2 ist doppelt", Assert.Throws<ArgumentException>(() => str.RefreshBuffer()).Message);
        }

        [Fact]
        public void RefreshRegisterById_SplitsManualAndAutomaticRegisters()
        {
            Strecke str = Read(Route);
            str.RefreshRegisterById();
            // Register 0 is left out; 4999 counts as manual and 5000 and 7000 as automatic, giving
            // ranges 4999..4999 and 5000..7000.
            Assert.Equal(new[] { 4999, 5000, 7000 }, str.RegisterById.Keys.OrderBy(k => k));
            Strecke.RegisterDestination[] reg4999 = str.RegisterById[4999];
            // Both users of 4999 appear in element order, each holding the element and the
            // direction info carrying the register.
            Assert.Equal(new[] { 10, 11 }, reg4999.Select(d => d.DestElement.Nummer));
            Assert.Same(str.Get_ElementById(10).GreenDirectionInfo, reg4999[0].DestElementInfo);
            Assert.Equal(new[] { 4999, 4999, 5000, 7000 }, new[] { str.MinUsedManualRegister, str.MaxUsedManualRegister, str.MinUsedAutoRegister, str.MaxUsedAutoRegister });

            // No elements leaves the manual minimum above its maximum, an empty range; a null
            // array leaves the map null and the auto minimum 0.
            str.Streckenelemente = new Strecke.Element[0];
            str.RefreshRegisterById();
            Assert.True(str.MinUsedManualRegister > str.MaxUsedManualRegister);
            str.Streckenelemente = null;
            str.RefreshRegisterById();
            Assert.Null(str.RegisterById);
            Assert.Equal(0, str.MinUsedAutoRegister);
        }

        [Fact]
        public void SignalFrames_CountAnimationsOfTheLinkedLandscape()
        {
            using (var files = new TestFiles())
            {
                // Animations are collected in order across the three Landschaft blocks, the empty
                // middle one adding none.
                files.Write(@"Signals\Test\Mast.ls3", "<Zusi><Landschaft><Animation AniBeschreibung=\"Fluegel\"/><Animation AniBeschreibung=\"Licht\"/></Landschaft>"
                    + "<Landschaft/><Landschaft><Animation AniBeschreibung=\"Blende\"/></Landschaft></Zusi>");
                Strecke.Signal sig = Read(Route).Get_ElementById(10).GreenDirectionInfo.Signale[0];
                Strecke.Signal.Frame mast = sig.Dateilinks[0], leer = sig.Dateilinks[1];

                Assert.Equal(new[] { "Fluegel", "Licht", "Blende" }, mast.CalculateAnimationen());
                Assert.Equal(new[] { "" }, leer.CalculateAnimationen());
                // CountAnimationen throws until the frames' counts have been set.
                Assert.Throws<InvalidOperationException>(() => sig.CountAnimationen());
                mast.SetAnimationen();
                leer.SetAnimationen();
                Assert.Equal(0, leer.AnimationenCount);
                Assert.Equal(4, sig.CountAnimationen());
                // CountAnimationenBefore sums the frames ahead of the given one, here mast's 3; a
                // frame not in the list is out of range.
                Assert.Equal(3, sig.CountAnimationenBefore(leer));
                Assert.Throws<ArgumentOutOfRangeException>(() => sig.CountAnimationenBefore(new Strecke.Signal.Frame()));

                files.Write(@"Signals\Test\Mast.ls3", "<Zusi><Landschaft><Animation AniBeschreibung=\"Fluegel\"/></Landschaft></Zusi>");
                // SetAnimationen keeps the count already set despite the changed file;
                // RefreshAnimationen reads it anew.
                mast.SetAnimationen();
                Assert.Equal(3, mast.AnimationenCount);
                mast.RefreshAnimationen();
                Assert.Equal(1, mast.AnimationenCount);
            }
        }

        [Fact]
        public void Signalbild_IsPackedIntoOneNumberBothWays()
        {
            // Signalbild 5 is binary 101, so the array lists bits lowest first; [false, true,
            // false, false] packs back to 2, trailing false entries adding nothing.
            Strecke.Signal.Matrix m = Read(Route).Get_ElementById(10).GreenDirectionInfo.Signale[0].Matrixzellen[0];
            Assert.Equal(new[] { true, false, true }, m.Signalbild);
            m.Signalbild = new[] { false, true, false, false };
            Assert.Equal(2L, m.SignalbildInternal);
            // -1 sets all 64 bits, 0 and null map to no bits, and 65 entries cannot be packed.
            m.SignalbildInternal = -1;
            Assert.Equal(64, m.Signalbild.Length);
            m.SignalbildInternal = 0;
            Assert.Empty(m.Signalbild);
            m.Signalbild = null;
            Assert.Equal(0L, m.SignalbildInternal);
            m.Signalbild = new bool[65];
            Assert.Throws<ArgumentOutOfRangeException>(() => m.SignalbildInternal);
        }

        [Fact]
        public void Utm_ConvertsKilometresToMetresAndBackTowardsZero()
        {
            // Kilometre values are scaled by 1000; the reverse truncates toward zero, so 512999.9
            // m gives 512 and -1500 m gives -1.
            Strecke.UTM utm = Read(Route).UTMPoint;
            Location l = utm.ToLocation();
            Assert.Equal(new[] { 512000f, 5600000f, 0f }, new[] { l.X, l.Y, l.Z });
            Strecke.UTM back = Strecke.UTM.FromLocationGrob(new Location() { X = 512999.9f, Y = -1500f }, 32, "U");
            Assert.Equal(new object[] { 512, -1, 32, "U" }, new object[] { back.WE, back.NS, back.Zone, back.Zone2 });
        }
    }
}
