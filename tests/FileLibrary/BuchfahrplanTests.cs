/*
 * Exercises the Buchfahrplan timetable model: the batch Main that renders timetables into tables
 * and images, header formatting by layout code, and the helpers that rewrite rows, times and
 * header fields. Timetable and Zeile build minimal timetable XML as strings. Read deserialises
 * that XML through Zusi.Deserialize and returns the first timetable. DreiHalte is a three-stop run
 * with a speed row between the first two stops. Main uses the current directory and static
 * translation and category settings, so its test runs in a temporary folder and resets those
 * settings afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZusiCLIProject.FileLibrary.Zusi3;
using Xunit;

namespace ZusiCLIProject.Tests.FileLibrary
{
    public class BuchfahrplanTests
    {
        private static readonly string[] MainInputs = { "RE11160", "IC3210", "MEr81607_81610", "IC981", "IC781", "EC21", "ICE501", "KT50375", "ME82807", "ME82811", "N5000", "N5006", "RE57236", "S66063_6064", "TfzfD83026", "Ueg69900", "RE3913", "RE10114", "S30636", "RB88094", "GM60130", "GM60131", "EK54080", "RE3910", "CS53106", "S11004_1013", "ICE12", "S3027_3034", "X-DekoDeutzerfeld_Gleis60" };

        internal static string Timetable(string gattung, string nummer, string zuglauf, string zeilen)
        {
            // Only Gattung, Nummer and Zuglauf vary; the linked train file is named from Gattung
            // and Nummer, so RE with 3913 links to Timetables\Test\RE3913.trn.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Zusi>\n<Info DateiTyp=\"Buchfahrplan\" Version=\"A.1\"/>\n"
                + "<Buchfahrplan Gattung=\"" + gattung + "\" Nummer=\"" + nummer + "\" Zuglauf=\"" + zuglauf + "\" BR=\"111\" Masse=\"300000\" spMax=\"33.33\" Laenge=\"150\" BremsstellungZug=\"2\" MBrh=\"1.2\">\n"
                + "<Datei_trn Dateiname=\"Timetables\\Test\\" + gattung + nummer + ".trn\"/>\n" + zeilen + "</Buchfahrplan>\n</Zusi>\n";
        }

        internal static string Zeile(float laufweg, float km, string name, string ank, string abf, string extra = "")
        {
            // A null name, arrival or departure omits that element; times are given as HH:mm and
            // placed on a fixed day with :00 seconds.
            return "<FplZeile FplLaufweg=\"" + laufweg + "\"" + extra + "><Fplkm km=\"" + km + "\"/>"
                + (name == null ? "" : "<FplName FplNameText=\"" + name + "\"/>")
                + (ank == null ? "" : "<FplAnk Ank=\"2020-01-01 " + ank + ":00\"/>")
                + (abf == null ? "" : "<FplAbf Abf=\"2020-01-01 " + abf + ":00\"/>") + "</FplZeile>\n";
        }

        /// <summary>
        /// Stops at Laufweg 0, 5000 and 9000 (km 12.3, 17.3 and 21.3), with a 27.78 speed row at
        /// 2500; the first stop has only a departure and the last only an arrival.
        /// </summary>
        private static readonly string DreiHalte = Zeile(0, 12.3f, "Aheim", null, "08:00") + "<FplZeile FplLaufweg=\"2500\"><FplvMax vMax=\"27.78\"/></FplZeile>\n"
            + Zeile(5000, 17.3f, "Bstadt", "08:05", "08:06") + Zeile(9000, 21.3f, "Cdorf", "08:10", null);

        internal static Buchfahrplan Read(string xml)
        {
            using (Stream s = TestFiles.Xml(xml))
                return Zusi.Deserialize(s).Buchfahrplaene[0];
        }

        [Fact]
        public void Main_WritesTablesImagesAndTranslationCaptureForEveryListedTimetable()
        {
            string oldDir = Directory.GetCurrentDirectory();
            using (var files = new TestFiles())
            {
                foreach (string name in MainInputs)
                    files.Write(@"Input\" + name + ".timetable.xml", Timetable("RE", new string(name.SkipWhile(char.IsLetter).TakeWhile(char.IsDigit).ToArray()), "Aheim - Cdorf", DreiHalte));
                // Declares RE numbers 3000 to 3999; the range appears as (3000,3999) in the 1965
                // table asserted below.
                files.Write("Zuggattungsnummern.csv", "RE;3000;3999" + Environment.NewLine);
                // An English translation for one header key, so the 2006 table is expected to
                // begin with Route.
                files.Write("Translation_English.txt", "Buchfahrplan.Header.Strecke = Route" + Environment.NewLine);
                // System.Drawing opens the X display once per process and keeps it. Inside the test
                // host Xvfb now and then drops a new connection, so the display is opened here first.
                for (int i = 0; ; i++)
                {
                    try { using (System.Drawing.Graphics.FromHwnd(IntPtr.Zero)) break; }
                    catch (NotSupportedException) when (i < 10) { System.Threading.Thread.Sleep(100); }
                }
                try
                {
                    // Main works relative to the current directory, which the finally block
                    // restores even when Main throws.
                    Directory.SetCurrentDirectory(files.Dir);
                    Buchfahrplan.Main();
                }
                finally
                {
                    Directory.SetCurrentDirectory(oldDir);
                    // Static translation and category settings are replaced, so that later tests
                    // do not see what Main loaded.
                    Buchfahrplan.TranslationLoadFile(files.Write("empty.txt", ""));
                    Buchfahrplan.ZuggattungsnummernDefault = null;
                }

                // Results mirror the input path under BuchfplTempResults; each input and layout
                // must produce a non-empty csv and png and an existing emf.
                string results = Path.Combine(files.Dir, "BuchfplTempResults", "Input");
                foreach (string name in MainInputs)
                    foreach (string layout in new[] { "1965", "1979", "2006", "at", "0debug" })
                    {
                        Assert.True(new FileInfo(Path.Combine(results, name + ".timetable.xml." + layout + ".csv")).Length > 0, name + " " + layout);
                        Assert.True(new FileInfo(Path.Combine(results, name + ".timetable.xml." + layout + ".png")).Length > 0, name + " " + layout);
                        Assert.True(File.Exists(Path.Combine(results, name + ".timetable.xml." + layout + ".emf")), name + " " + layout);
                    }
                string s2006 = File.ReadAllText(Path.Combine(results, "RE11160.timetable.xml.2006.csv"));
                Assert.StartsWith("Route Aheim - Cdorf", s2006.TrimStart('\uFEFF'));
                Assert.Contains("Bstadt\t17.3\t08.05\t08.06", s2006);
                Assert.Contains("RE 11160 tgl  (3000,3999)", File.ReadAllText(Path.Combine(results, "RE11160.timetable.xml.1965.csv")));
                // Main also writes Translation_German.txt with each key's German text.
                Assert.Contains("Buchfahrplan.Header.Strecke = Strecke", File.ReadAllText(Path.Combine(files.Dir, "Translation_German.txt")));
            }
        }

        [Fact]
        public void CreateBitmap_DrawsASpanMarkerWithoutItsClosingMarkerAsPlainText()
        {
            var engine = new BuchfahrplanLayoutEngine();
            // StreamlineContent removes the @[@ marker, giving ab; a row with an unclosed @(@ span
            // still renders to a bitmap of positive width.
            Assert.Equal("ab", BuchfahrplanLayoutEngine.StreamlineContent("a@[@b"));
            using (var image = engine.CreateBitmap("Bstadt\ta@(@b\t", false))
                Assert.True(image.Width > 0);
        }

        [Fact]
        public void HeaderFormat_PicksTheLayoutByYearAndCountry()
        {
            Buchfahrplan bf = Read(Timetable("RE", "3913", "Aheim - Cdorf", DreiHalte));
            // The year picks the layout: 1965 to 1971 use the 1965 layout, 1972 to 1998 the 1979
            // layout, and 1999 on the 2006 layout; S sets the 2006 layout's first flag, the at
            // codes choose the Austrian layout with x and rG setting different flags, and the
            // unknown country ch throws.
            Assert.Equal(bf.ToDE1965String(false), string.Format("{0:de-1965}", bf));
            Assert.Equal(bf.ToDE1965String(false), string.Format("{0:de-1971}", bf));
            Assert.Equal(bf.ToDE1979String(false, false, false), string.Format("{0:de-1972}", bf));
            Assert.Equal(bf.ToDE1979String(false, false, false), string.Format("{0:de-1998}", bf));
            Assert.Equal(bf.ToDE2006String(false, false, false, false), string.Format("{0:de-1999}", bf));
            Assert.Equal(bf.ToDE2006String(true, false, false, false), string.Format("{0:de-2006S}", bf));
            Assert.Equal(bf.ToATString(false, false, false, true, null, false), string.Format("{0:at-x}", bf));
            Assert.Equal(bf.ToATString(false, false, false, false, null, true), string.Format("{0:at-rG}", bf));
            Assert.Contains("Strecke Aheim - Cdorf", bf.ToString());
            Assert.Throws<ArgumentOutOfRangeException>(() => bf.ToString("ch-2006", null));
        }

        [Fact]
        public void ResetTimes_TakesTimesFromTheLinkedTrainFileAndSkipsUnknownStations()
        {
            using (var files = new TestFiles())
            {
                Buchfahrplan bf = Read(Timetable("RE", "3913", "Aheim - Cdorf", DreiHalte));
                // The train is written under the linked file name, so that DateiTrn.Content can
                // load it.
                files.Write(bf.DateiTrn.Dateiname, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Zusi><Zug Gattung=\"RE\">"
                    + "<FahrplanEintrag Betrst=\"Aheim\" Abf=\"2020-01-01 09:00:00\"/>"
                    + "<FahrplanEintrag Betrst=\"Xdorf\" Abf=\"2020-01-01 09:02:00\"/>"
                    + "<FahrplanEintrag Betrst=\"Bstadt\" Ank=\"2020-01-01 09:05:00\" FplEintrag=\"1\"/>"
                    + "<FahrplanEintrag Betrst=\"Bstadt\" Ank=\"2020-01-01 09:05:00\"/>"
                    + "<FahrplanEintrag Betrst=\"Bstadt\" Ank=\"2020-01-01 09:05:00\" Abf=\"2020-01-01 09:07:00\" FzgVerbandAktion=\"1\"/>"
                    + "<FahrplanEintrag Betrst=\"Cdorf\" Ank=\"2020-01-01 09:12:00\"/></Zug></Zusi>");
                var errors = new List<string>();

                // Bstadt has three entries; the row ends with arrival 09:05, departure 09:07 and a
                // direction change, and only the entry with FzgVerbandAktion carries that
                // departure.
                bf.ResetTimes(bf.DateiTrn.Content.Zug, errors);

                // The start row keeps no arrival, the speed row at index 1 gets no times, and the
                // end row keeps no departure.
                Assert.Null(bf.Zeilen[0].FplAnk);
                Assert.Equal(new DateTime(2020, 1, 1, 9, 0, 0), bf.Zeilen[0].FplAbf.Abf);
                Assert.Null(bf.Zeilen[1].FplAbf);
                Assert.Equal(new DateTime(2020, 1, 1, 9, 5, 0), bf.Zeilen[2].FplAnk.Ank);
                Assert.Equal(new DateTime(2020, 1, 1, 9, 7, 0), bf.Zeilen[2].FplAbf.Abf);
                Assert.True(bf.Zeilen[2].FplRichtungswechsel);
                Assert.Equal(new DateTime(2020, 1, 1, 9, 12, 0), bf.Zeilen[3].FplAnk.Ank);
                Assert.Null(bf.Zeilen[3].FplAbf);
                // Xdorf has no row in the timetable, so it is the only entry skipped and reported.
                Assert.Equal(new[] { "ResetTimes: Warning: Btrst not found: Jumped over Xdorf" }, errors);
            }
        }

        [Fact]
        public void ResetTrainGuessings_DerivesEddyCurrentBrakeAndLocoLengthFromBR()
        {
            Buchfahrplan bf = Read(Timetable("ICE", "12", "Aheim - Cdorf", DreiHalte));
            bf.BR = "406 + 101+ET 425+ V 60";
            // With this series string the loco length comes out as 19.58 × 2 = 39.16.
            bf.ResetTrainGuessings(true, true);
            Assert.True(bf.Wirbelstrombremse);
            Assert.Equal(19.58f * 2, bf.LaengeLoks, 3);

            // Nine 101s would exceed the train's Laenge of 150 from the header, and the loco
            // length equals 150.
            bf.BR = "101+101+101+101+101+101+101+101+101";
            bf.ResetTrainGuessings(false, true);
            Assert.True(bf.Wirbelstrombremse);
            Assert.Equal(150f, bf.LaengeLoks);
        }

        [Fact]
        public void RemoveInvalidVmaxAndGNT_DropOnlyTheSelectedEntries()
        {
            Buchfahrplan bf = Read(Timetable("RE", "1", "A - C", "<FplZeile><FplvMax vMax=\"0\"/><FplvMaxGNT vMax=\"-1\"/><FplIcon FplIconNr=\"3\"/><FplIcon FplIconNr=\"5\"/></FplZeile>"
                + "<FplZeile><FplvMax vMax=\"-1\"/><FplvMaxGNT vMax=\"10\"/></FplZeile>"));
            bf.GNTSpalte = true;

            // The second flag removes speeds of 0 and the first removes speeds of -1, in both the
            // normal and the GNT column; the GNT speed of 10 survives both calls.
            bf.RemoveInvalidVmax(false, true);
            Assert.Null(bf.Zeilen[0].FplvMax);
            Assert.NotNull(bf.Zeilen[0].FplvMaxGNT);
            Assert.NotNull(bf.Zeilen[1].FplvMax);
            bf.RemoveInvalidVmax(true, false);
            Assert.Null(bf.Zeilen[0].FplvMaxGNT);
            Assert.Null(bf.Zeilen[1].FplvMax);
            Assert.NotNull(bf.Zeilen[1].FplvMaxGNT);

            // With the second flag, icon 3 is dropped and the GNT column is switched off while GNT
            // speeds stay; with the first flag, the GNT speeds are dropped as well.
            bf.RemoveGNT(false, true);
            Assert.Equal(new[] { 5 }, bf.Zeilen[0].FplIcon.Select(i => i.FplIconNr));
            Assert.NotNull(bf.Zeilen[1].FplvMaxGNT);
            Assert.False(bf.GNTSpalte);
            bf.RemoveGNT(true, false);
            Assert.Null(bf.Zeilen[1].FplvMaxGNT);
        }

        [Fact]
        public void RemoveEdgeTimes_RemovesArrivalAtStartAndDepartureAtEndOnlyForStationsOfTheRun()
        {
            string zeilen = Zeile(0, 1, "Aheim Pbf", "07:58", "08:00") + Zeile(1, 2, "Bstadt", "08:05", "08:06") + Zeile(2, 3, "Cdorf", "08:10", "08:12");
            Buchfahrplan bf = Read(Timetable("RE", "1", "Aheim - Cdorf", zeilen));
            // The last two flags remove edge times only when the end rows match the Zuglauf, and
            // Aheim Pbf counts as Aheim; for Xheim - Ydorf only the first two flags remove them.
            bf.RemoveEdgeTimes(false, false, true, true);
            Assert.Null(bf.Zeilen[0].FplAnk);
            Assert.NotNull(bf.Zeilen[0].FplAbf);
            Assert.Null(bf.Zeilen[2].FplAbf);
            Assert.NotNull(bf.Zeilen[2].FplAnk);

            bf = Read(Timetable("RE", "1", "Xheim - Ydorf", zeilen));
            bf.RemoveEdgeTimes(false, false, true, true);
            Assert.NotNull(bf.Zeilen[0].FplAnk);
            Assert.NotNull(bf.Zeilen[2].FplAbf);
            bf.RemoveEdgeTimes(true, true, false, false);
            Assert.Null(bf.Zeilen[0].FplAnk);
            Assert.Null(bf.Zeilen[2].FplAbf);
        }

        /// <summary>
        /// Header attributes that every part from Outsource and SplitBuchfpl must keep; they
        /// replace MBrh in the generated header.
        /// </summary>
        private const string HeaderMarks = "MBrh=\"1.2\" Verkehrstage=\"Mo-Fr\" Grenzlast=\"1\" MindestAchsenGebremst=\"1\" Wirbelstrombremse=\"1\" LaengeLoks=\"19.5\"";

        private static void AssertHeaderMarks(Buchfahrplan b)
        {
            Assert.Equal("Mo-Fr", b.Verkehrstage);
            Assert.True(b.Grenzlast && b.MindestAchsenGebremst && b.Wirbelstrombremse);
            Assert.Equal(19.5f, b.LaengeLoks);
        }

        [Fact]
        public void Outsource_SplitsAtTheRowAndCarriesSpeedKmAndHeader()
        {
            // Adds a km jump row at 9500 (21.8 continuing as 20.5) and a fourth stop, Dstadt.
            string zeilen = DreiHalte + "<FplZeile FplLaufweg=\"9500\"><Fplkm km=\"21.8\" FplSprung=\"1\" FplkmNeu=\"20.5\"/></FplZeile>\n" + Zeile(12000, 23f, "Dstadt", "08:15", null);
            string xml = Timetable("RE", "1", "Aheim - Dstadt", zeilen).Replace("MBrh=\"1.2\"", HeaderMarks);
            Buchfahrplan bf = Read(xml);
            // Outsource(2) keeps rows 0 to 2 in bf, so Bstadt ends the first part and also starts
            // the second; row 1's speed 27.78 moves to the second part's first row, and kmStart is
            // Bstadt's 17.3.
            Buchfahrplan second = bf.Outsource(2);
            Assert.Equal(3, bf.Zeilen.Length);
            Assert.Equal(new[] { "Bstadt", "Cdorf", null, "Dstadt" }, second.Zeilen.Select(z => z.FplName?.FplNameText));
            Assert.Equal(27.78f, second.Zeilen[0].FplvMax.vMax);
            Assert.Equal("Bstadt", bf.Zeilen[2].FplName.FplNameText);
            Assert.Equal(17.3f, second.kmStart);
            Assert.Contains("Start: km 17.3", second.ToDebugString(false, false, false, false));
            AssertHeaderMarks(bf);
            AssertHeaderMarks(second);

            // Splitting at the speed row, which has no km, gives the second part a start of 17.3,
            // and its first row is filled with that km.
            second = Read(xml).Outsource(1);
            Assert.Equal(17.3f, second.kmStart);
            Assert.Equal(17.3f, second.Zeilen[0].Fplkm.km);

            // Splitting at the jump row starts from its new km, 20.5, not 21.8.
            second = Read(xml).Outsource(4);
            Assert.Equal(20.5f, second.kmStart);
            Assert.Contains("Start: km 20.5", second.ToDebugString(false, false, false, false));
        }

        [Fact]
        public void SplitBuchfpl_SplitsATimetableOfThreeNumbersIntoThree()
        {
            // Nummer 1_2_3 and four stations in Zuglauf give three parts, split at Bstadt and
            // Cdorf; Xdorf and Ydorf are intermediate stops.
            string zeilen = Zeile(0, 0, "Aheim", null, "08:00") + Zeile(1, 1, "Bstadt", "08:05", "08:06") + Zeile(2, 2, "Xdorf", "08:08", "08:09")
                + Zeile(3, 3, "Cdorf", "08:10", "08:11") + Zeile(4, 4, "Ydorf", "08:13", "08:14") + Zeile(5, 5, "Dstadt", "08:20", null);
            Zusi z;
            using (Stream s = TestFiles.Xml(Timetable("RB", "1_2_3", "Aheim - Bstadt - Cdorf - Dstadt", zeilen).Replace("MBrh=\"1.2\"", HeaderMarks)))
                z = Zusi.Deserialize(s);

            Buchfahrplan.SplitBuchfpl(z);

            Assert.Equal(new[] { "1", "2", "3" }, z.Buchfahrplaene.Select(b => b.Nummer));
            Assert.Equal(new[] { "Aheim - Bstadt", "Bstadt - Cdorf", "Cdorf - Dstadt" }, z.Buchfahrplaene.Select(b => b.Zuglauf));
            Assert.Equal("Bstadt", z.Buchfahrplaene[1].Zeilen[0].FplName.FplNameText);
            Assert.Equal("Cdorf", z.Buchfahrplaene[1].Zeilen.Last().FplName.FplNameText);
            Assert.Equal("Cdorf", z.Buchfahrplaene[2].Zeilen[0].FplName.FplNameText);
            // kmStart is the km of each part's first station: Aheim 0, Bstadt 1 and Cdorf 3.
            Assert.Equal(new[] { 0f, 1f, 3f }, z.Buchfahrplaene.Select(b => b.kmStart));
            foreach (Buchfahrplan b in z.Buchfahrplaene)
                AssertHeaderMarks(b);
        }

        [Fact]
        public void ResetGglAufgleisfahrstrassen_PairsOnlyTheFirstRunOfRows()
        {
            Buchfahrplan bf = Read(Timetable("RE", "1", "A - C", "<FplZeile FplRglGgl=\"2\" FplLaufweg=\"10\"/><FplZeile FplRglGgl=\"2\" FplLaufweg=\"10\"><FplSignaltyp FplSignaltypNr=\"10\"/><FplName FplNameText=\"S\"/></FplZeile>"
                + "<FplZeile FplLaufweg=\"20\"/><FplZeile FplRglGgl=\"2\" FplLaufweg=\"30\"/><FplZeile FplRglGgl=\"2\" FplLaufweg=\"30\"/>"));
            // In the first pair of rows sharing a Laufweg with FplRglGgl 2, the second row becomes
            // 3 and loses its name and signal type; the later pair at 30 is left as it is.
            bf.ResetGglAufgleisfahrstrassen();
            Assert.Equal(new int?[] { 2, 3, null, 2, 2 }, bf.Zeilen.Select(z => z.FplRglGgl));
            Assert.Null(bf.Zeilen[1].FplName);
            Assert.Null(bf.Zeilen[1].FplSignaltyp);
        }

        [Fact]
        public void CorrectLauflaengen_ShiftsRowsAfterABackwardJump()
        {
            Buchfahrplan bf = Read(Timetable("RE", "1", "A - C", "<FplZeile FplLaufweg=\"100\"/><FplZeile FplLaufweg=\"5\"/><FplZeile FplLaufweg=\"10\"/><FplZeile FplLaufweg=\"8\"/>"));
            // After Laufweg drops from 100 to 5, every following row is shifted by 95: 5 becomes
            // 100, 10 becomes 105 and 8 becomes 103.
            bf.CorrectLauflaengen(3);
            Assert.Equal(new[] { 100f, 100f, 105f, 103f }, bf.Zeilen.Select(z => z.FplLaufweg));
        }

#pragma warning disable CS0612
        [Fact]
        public void VerkehrstageTransform_DropsConflictingNumbersAndDaily()
        {
            // CS0612 is the obsolete-member warning, suppressed for these calls. Quotes are
            // stripped, tgl. maps to an empty value, 300 with conflicting days is dropped
            // entirely, and 400 without a value is ignored.
            var data = Buchfahrplan.LoadVerkehrstageTransformFromString(string.Join(Environment.NewLine, "\"100\";Mo-Fr", "200;tgl.", "300;Sa", "300;So", "300;Sa", "400"));
            Assert.Equal(new Dictionary<string, string> { { "100", "Mo-Fr" }, { "200", "" } }, data);
            Buchfahrplan bf = Read(Timetable("RE", "100", "A - C", ""));
            // Nummer 100 takes Mo-Fr from the table.
            bf.ResetVerkehrstage(data);
            Assert.Equal("Mo-Fr", bf.Verkehrstage);
        }
#pragma warning restore CS0612
    }
}
