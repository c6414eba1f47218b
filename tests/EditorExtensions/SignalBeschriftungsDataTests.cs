/*
 * Checks how signal lettering is turned into assistant steps, and how lettering strings are
 * parsed, named and measured. Steps builds a SignalBeschriftung form with own-file generation off
 * in a given TafelMode, assigns the lettering and reads back the step list. The form is created
 * inside UiThread.Run. The second test calls the static helpers of SignalBeschriftungsData
 * directly: superscript guessing, parsing into glyph data, file-name building, width measurement
 * and triangulation.
 */
using System;
using ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions;
using Xunit;

namespace ZusiCLIProject.Tests.EditorExtensions
{
    public class SignalBeschriftungsDataTests
    {
        private static string[] Steps(SignalBeschriftung.TafelMode mode, string lettering)
        {
            using (var form = new SignalBeschriftung() { SettingTafelMode = mode, UseGenerateOwnFile = false })
            {
                // Assigning the lettering is what fills AssistentAuswahl, which is read straight
                // after; mode and own-file flag are already set by the initializer.
                form.NameAuswahl = lettering;
                return form.AssistentAuswahl;
            }
        }

        [Fact]
        public void Lettering_MapsToTheAssistantStepsOfEachMode()
        {
            UiThread.Run(() =>
            {
                var tafel = SignalBeschriftung.TafelMode.Tafelausfuehrung;
                var bez = SignalBeschriftung.TafelMode.Bezeichnung;
                // The same lettering gives different steps per mode: Tafelausfuehrung adds a
                // category and a track-number step before the digit, while Bezeichnung needs only
                // the category.
                Assert.Equal(new[] { "Kennziffern (Blocksignale)", "1-stellige Gleisnummer", "7" }, Steps(tafel, "7"));
                Assert.Equal(new[] { "Signalnummer 1-stellig", "7" }, Steps(bez, "7"));
                Assert.Equal(new[] { "Fernstellbezirk + Kennbuchstabe", "3", "F" }, Steps(tafel, "3F"));
                Assert.Equal(new[] { "1-stellige Nummer + Kennbuchstabe", "3", "F" }, Steps(bez, "3F"));
                Assert.Equal(new[] { "Kennbuchstabe + 2-stellige Gleisnummer", "Hauptsperrsignal (HS)", "Leerstelle", "4" }, Steps(tafel, "Hs 4"));
                Assert.Equal(new[] { "Kennbuchstabe + 2-stellige Nummer", "N", "1", "2" }, Steps(bez, "Ls N12"));
                Assert.Equal(new[] { "Signalnummer 1-stellig und Abschnittsnummer", "1", "IV" }, Steps(bez, "1IV"));
                // A digit followed by a Roman section number has steps only in Bezeichnung mode; a
                // lettering that fits no pattern yields an empty list, not an exception.
                Assert.Empty(Steps(tafel, "1IV"));
                Assert.Equal(new[] { "Kennbuchstabe + Gleisnummer + Abteilungsnummer", "P", "Gleisnummer 2-stellig und 2-stellige Abteilungsnummer", "1", "2", "II" }, Steps(tafel, "P12II"));
                Assert.Equal(new[] { "Kennbuchstabe + 2 1-stellige Gleisnummern", "Schrägstrich", "A", "1", "2" }, Steps(tafel, "A1/2"));
                // A space step marks the side with the one-digit track number: before 1 in A1-23,
                // and before 3 in A12-3.
                Assert.Equal(new[] { "Kennbuchstabe + 2 2-stellige Gleisnummern", "Bindestrich", "A", "Leerstelle", "1", "2", "3" }, Steps(tafel, "A1-23"));
                Assert.Equal(new[] { "Kennbuchstabe + 2 2-stellige Gleisnummern", "Bindestrich", "A", "1", "2", "Leerstelle", "3" }, Steps(tafel, "A12-3"));
                Assert.Equal(new[] { "Fernstellbezirk + Kennbuchstabe + 3-stellige Nummer", "2", "B", "1", "0", "5" }, Steps(bez, "2B105"));
                Assert.Empty(Steps(tafel, "ABCDEFG"));
                // With own-file generation on, the same lettering reduces to the single step
                // Kennbuchstabe.
                using (var form = new SignalBeschriftung() { UseGenerateOwnFile = true })
                {
                    form.NameAuswahl = "A12-3";
                    Assert.Equal(new[] { "Kennbuchstabe" }, form.AssistentAuswahl);
                }
            });
        }

        [Fact]
        public void SuperscriptGuessAndFileNames_FollowTheGlyphClasses()
        {
            // Trailing lower-case letters and digits after the base become a superscript: 12a
            // gives 12^(a), IV3 gives IV^(3) and 1bc2 gives 1^(bc2), while A3 stays unchanged.
            Assert.Equal("12^(a)", SignalBeschriftungsData.GuessStringFromSignalbeschr("12a"));
            Assert.Equal("IV^(3)", SignalBeschriftungsData.GuessStringFromSignalbeschr("IV3"));
            Assert.Equal("A3", SignalBeschriftungsData.GuessStringFromSignalbeschr("A3"));
            Assert.Equal("1^(bc2)", SignalBeschriftungsData.GuessStringFromSignalbeschr("1bc2"));

            // File names spell formatting and special glyphs as words joined by underscores, for
            // example - as Minus, ^ as Sup and a line break as NewLine.
            string Name(string s) => SignalBeschriftungsData.GetFileNameBeschriftung(SignalBeschriftungsData.FromString(s));
            Assert.Equal("12_SupLower_a", Name("12^(a)"));
            Assert.Equal("A_Minus_B", Name("A-B"));
            Assert.Equal("A_Sub_2_Sup_3", Name("A_2^3"));
            Assert.Equal("X_NewLine_Char2E_Y", Name("X\r\n.Y"));

            var data = SignalBeschriftungsData.FromString("A^(bc)d");
            // Only the glyphs inside ^( ) are marked upper, so A^(bc)d yields false, true, true,
            // false.
            Assert.Equal(new[] { false, true, true, false }, data.ConvertAll(d => d.IsUpper));
            Assert.Equal(-0.24f, SignalBeschriftungsData.MeasureBeschriftungsDatas(data), 4);
            // The five-point outline yields three triangles, 0-1-4, 1-3-4 and 1-2-3; the two-point
            // outline 5,6 adds none.
            Assert.Equal(new[] { 0, 1, 4, 1, 3, 4, 1, 2, 3 }, SignalBeschriftungsData.Triangulate(new[] { new[] { 0, 1, 2, 3, 4 }, new[] { 5, 6 } }));
        }
    }
}
