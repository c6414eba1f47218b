/*
 * Drives a WinForms assistant that turns a signal label typed into txtName into lines in
 * txtAssistent, and also writes or removes a tool-generated Sigbeschr_Buchstabe.signal.xml in the
 * first Zusi data directory. The list is recomputed through BeschriftungResults when the label
 * changes, when the own-file checkbox changes, and when the pattern box changes while that box is
 * checked. BeschriftungResults either returns a fixed entry or splits the label into typed parts
 * in BeschriftungPartsAndTypes and matches the type sequence in BeschriftungResultsUseAssistent.
 * The checkbox state and size choice are kept in static fields, so each new form starts with the
 * values last chosen in any instance. The host reads the results through the public properties and
 * reacts to the Weiter and Ende events, while PrepareOwnFile and UnPrepareOwnFile are static and
 * touch only the file system.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions
{
    public partial class SignalBeschriftung : Form
    {
        /// <summary>
        /// Shared by all instances; written by chbGenerateOwnFile_CheckedChanged and read by the
        /// constructor.
        /// </summary>
        private static bool bufferedUseGenerateOwnFile = true;
        /// <summary>
        /// Size code shared by all instances: 3 large, 2 medium, 1 small. It is rewritten by every
        /// size radio button change.
        /// </summary>
        private static int bufferedGenerateOwnFileSize = 3;

        public SignalBeschriftung()
        {
            // Must run first, because the property setters below touch controls that it creates.
            InitializeComponent();

            // Going from the designer's unchecked state to true raises CheckedChanged, which
            // enables the dependent controls and refills the list.
            UseGenerateOwnFile = bufferedUseGenerateOwnFile;
            GenerateOwnFileSize = bufferedGenerateOwnFileSize;
        }


        /// <summary>
        /// Changes both parsing and matching. In Bezeichnung, Roman numerals are recognised after
        /// any leading part. Some digit patterns also get different descriptions in each mode.
        /// </summary>
        public enum TafelMode
        {
            Tafelausfuehrung,
            Bezeichnung,
        }

        /// <summary>
        /// Set by the host; an unset property holds Tafelausfuehrung, the enum's zero value.
        /// </summary>
        public TafelMode SettingTafelMode { get; set; }

        /// <summary>
        /// Splits the label into two parallel lists of equal length. Key holds display parts and
        /// Value holds one type code per part: "Hs", "A" letter, "1" digit, "X" Roman numeral tail,
        /// "s" space, "-" separator.
        /// </summary>
        KeyValuePair<List<string>, List<string>> BeschriftungPartsAndTypes
        {
            get
            {
                string beschriftung = txtName.Text ?? "";

                // Every "Ls " is removed wherever it occurs, so "Ls A1" is parsed as "A1".
                beschriftung = beschriftung.Replace("Ls ", "");

                List<string> teile = new List<string>();
                List<string> typ = new List<string>();
                // Only I, V and X count as Roman digits.
                List<string> roemischeZiffern = new List<string>("I,V,X".Split(','));

                for (int i = 0; i < beschriftung.Length; i++)
                {
                    // Remove(0, i) yields the rest of the string from position i.
                    if (beschriftung.Remove(0, i).StartsWith("Hs"))
                    {
                        teile.Add("Hauptsperrsignal (HS)");
                        typ.Add("Hs");
                        // Skips the 's' and one following space. For "Hs 12" the index reaches 2
                        // here, and the loop increment moves it to '1'.
                        if (beschriftung.Remove(0, i).StartsWith("Hs "))
                            i++;
                        i++;
                        continue;
                    }
                    else if (Char.IsUpper(beschriftung[i]))
                    {
                        // Roman numerals are only considered when the first part is a letter or
                        // "Hs", or when the mode is not Tafelausfuehrung. For "12X", Bezeichnung
                        // yields types 1,1,X, while Tafelausfuehrung yields 1,1,A.
                        if (typ.Count != 0 && (typ[0].Replace("Hs", "A") == "A" || SettingTafelMode != TafelMode.Tafelausfuehrung))
                        {
                            // A digit must already have been seen, so a leading "V" or "X" stays a
                            // letter.
                            if (typ.Contains("1") && roemischeZiffern.Contains(beschriftung[i].ToString()))
                            {
                                bool nurRoemischeZiffern = true;
                                // Scans to the end of the label. For "F1IVB" the run at 'I' fails
                                // because of 'B', so I, V and B each become separate "A" parts.
                                for (int j = i; j < beschriftung.Length; j++)
                                {
                                    if (!roemischeZiffern.Contains(beschriftung[j].ToString()))
                                        nurRoemischeZiffern = false;
                                }
                                if (nurRoemischeZiffern)
                                {
                                    // The whole Roman tail becomes one part, and break ends
                                    // parsing. For "F12IV" this gives parts F,1,2,IV with types
                                    // A,1,1,X.
                                    teile.Add(beschriftung.Remove(0, i));
                                    typ.Add("X");
                                    break;
                                }
                            }
                        }
                        teile.Add(beschriftung[i].ToString());
                        typ.Add("A");
                        continue;
                    }
                    else if (Char.IsNumber(beschriftung[i]))
                    {
                        // Char.IsNumber decides this, and each digit becomes its own part.
                        teile.Add(beschriftung[i].ToString());
                        typ.Add("1");
                        continue;
                    }
                    else if (beschriftung[i] == ' ')
                    {
                        // No pattern in BeschriftungResultsUseAssistent tests for "s", so a label
                        // that keeps a space gets an empty list.
                        teile.Add("Leerstelle");
                        typ.Add("s");
                        continue;
                    }
                    else if (beschriftung[i] == '-')
                    {
                        teile.Add("-");
                        typ.Add("-");
                        continue;
                    }
                    else if (beschriftung[i] == '/')
                    {
                        teile.Add("/");
                        typ.Add("-");
                        continue;
                    }
                }

                // Characters matching no branch, such as lowercase letters, are dropped without
                // adding a part.
                return new KeyValuePair<List<string>, List<string>>(teile, typ);
            }
        }

        /// <summary>
        /// Chooses between the fixed entry for own-file generation and the parsed assistant list,
        /// based on the checkbox alone.
        /// </summary>
        List<string> BeschriftungResults
        {
            get
            {
                if (chbGenerateOwnFile.Checked)
                {
                    return BeschriftungResultsUseGenerated;
                }
                else
                {
                    return BeschriftungResultsUseAssistent;
                }
            }
        }


        List<string> BeschriftungResultsUseGenerated
        {
            get
            {
                // Always this one entry; the pattern text does not influence it.
                return new List<string>() { "Kennbuchstabe" };
            }
        }

        /// <summary>
        /// Maps the type sequence to description lines, then appends the parts, some of them
        /// adjusted. Any sequence not listed gives an empty list.
        /// </summary>
        List<string> BeschriftungResultsUseAssistent
        {
            get
            {
                KeyValuePair<List<string>, List<string>> beschriftung = BeschriftungPartsAndTypes;
                List<string> teile = beschriftung.Key;
                List<string> typ = beschriftung.Value;

                List<string> result = new List<string>();
                if (typ.Count > 0)
                {
                    // Counts 1 and 2 use separate ifs, but their conditions exclude each other, so
                    // at most one matches.
                    if (typ.Count == 1)
                    {
                        if (typ[0] == "A")
                        {
                            result.Add("Kennbuchstabe");
                        }
                        if (typ[0] == "1" && SettingTafelMode == TafelMode.Tafelausfuehrung)
                        {
                            result.Add("Kennziffern (Blocksignale)");
                            result.Add("1-stellige Gleisnummer");
                        }
                        if (typ[0] == "1" && SettingTafelMode == TafelMode.Bezeichnung)
                        {
                            result.Add("Signalnummer 1-stellig");
                        }
                    }
                    else if (typ.Count == 2)
                    {
                        if (typ[0] == "A" && typ[1] == "A")
                        {
                            result.Add("2x Kennbuchstabe");
                        }
                        if (typ[0] == "1" && typ[1] == "A" && SettingTafelMode == TafelMode.Tafelausfuehrung)
                        {
                            result.Add("Fernstellbezirk + Kennbuchstabe");
                        }
                        if (typ[0] == "1" && typ[1] == "A" && SettingTafelMode == TafelMode.Bezeichnung)
                        {
                            result.Add("1-stellige Nummer + Kennbuchstabe");
                        }
                        if (typ[0] == "A" && typ[1] == "1" && SettingTafelMode == TafelMode.Tafelausfuehrung)
                        {
                            result.Add("Kennbuchstabe + 1-stellige Gleisnummer");
                        }
                        if (typ[0] == "A" && typ[1] == "1" && SettingTafelMode == TafelMode.Bezeichnung)
                        {
                            result.Add("Kennbuchstabe + 1-stellige Nummer");
                        }
                        if (typ[0] == "1" && typ[1] == "1" && SettingTafelMode == TafelMode.Tafelausfuehrung)
                        {
                            result.Add("Kennziffern (Blocksignale)");
                            result.Add("2-stellige Blocknummer");
                        }
                        if (typ[0] == "1" && typ[1] == "1" && SettingTafelMode == TafelMode.Bezeichnung)
                        {
                            result.Add("Signalnummer 2-stellig");
                        }
                        if (typ[0] == "1" && typ[1] == "X" && SettingTafelMode == TafelMode.Bezeichnung)
                        {
                            result.Add("Signalnummer 1-stellig und Abschnittsnummer");
                        }
                        if (typ[0] == "Hs" && typ[1] == "1")
                        {
                            result.Add("Kennbuchstabe + 2-stellige Gleisnummer");
                            // For "Hs1" the parts become "Hauptsperrsignal (HS)", "Leerstelle",
                            // "1".
                            teile.Insert(1, "Leerstelle");
                        }
                    }
                    else if (typ.Count == 3)
                    {
                        // From count 3 on, else-if chains stop at the first match. "Hs" is
                        // accepted wherever the code replaces it with "A" before comparing.
                        if (typ[0].Replace("Hs", "A") == "A" && typ[1] == "1" && typ[2] == "1" && SettingTafelMode == TafelMode.Tafelausfuehrung)
                        {
                            result.Add("Kennbuchstabe + 2-stellige Gleisnummer");
                        }
                        else if (typ[0].Replace("Hs", "A") == "A" && typ[1] == "1" && typ[2] == "1" && SettingTafelMode == TafelMode.Bezeichnung)
                        {
                            result.Add("Kennbuchstabe + 2-stellige Nummer");
                        }
                        else if (typ[0] == "1" && typ[1] == "1" && typ[2] == "1" && SettingTafelMode == TafelMode.Tafelausfuehrung)
                        {
                            result.Add("Kennziffern (Blocksignale)");
                            result.Add("3-stellige Blocknummer");
                        }
                        else if (typ[0] == "1" && typ[1] == "1" && typ[2] == "1" && SettingTafelMode == TafelMode.Bezeichnung)
                        {
                            result.Add("Signalnummer 3-stellig");
                        }
                        else if (typ[0] == "1" && typ[1] == "1" && typ[2] == "X" && SettingTafelMode == TafelMode.Bezeichnung)
                        {
                            result.Add("Signalnummer 2-stellig und Abschnittsnummer");
                        }
                        else if (typ[0].Replace("Hs", "A") == "A" && typ[1] == "1" && typ[2] == "X")
                        {
                            result.Add("Kennbuchstabe + Gleisnummer + Abteilungsnummer");
                            result.Add(teile[0]);
                            result.Add("Gleisnummer 1-stellig und " + teile[2].Length.ToString() + "-stellige Abteilungsnummer");
                            typ.RemoveAt(0);
                            teile.RemoveAt(0);
                        }
                        else if (typ[0] == "1" && typ[1] == "1" && typ[2] == "A" && SettingTafelMode == TafelMode.Bezeichnung)
                        {
                            result.Add("2-stellige Nummer + Kennbuchstabe");
                        }
                    }
                    else if (typ.Count == 4)
                    {
                        if (typ[0].Replace("Hs", "A") == "A" && typ[1] == "1" && typ[2] == "1" && typ[3] == "1")
                        {
                            result.Add("Kennbuchstabe + 3-stellige Nummer");
                        }
                        else if (typ[0].Replace("Hs", "A") == "A" && typ[1] == "1" && typ[2] == "-" && typ[3] == "1")
                        {
                            result.Add("Kennbuchstabe + 2 1-stellige Gleisnummern");
                            // Names the separator that was typed. For "A1-2" the result is the
                            // description, "Bindestrich", A, 1, 2, with the separator part
                            // removed.
                            result.Add((teile[2] == "-" ? "Bindestrich" : "Schrägstrich"));
                            typ.RemoveAt(2);
                            teile.RemoveAt(2);
                        }
                        else if (typ[0].Replace("Hs", "A") == "A" && typ[1] == "1" && typ[2] == "1" && typ[3] == "X")
                        {
                            result.Add("Kennbuchstabe + Gleisnummer + Abteilungsnummer");
                            result.Add(teile[0]);
                            // The length of the Roman tail gives the digit count of the section
                            // number. "IV" gives 2.
                            result.Add("Gleisnummer 2-stellig und " + teile[3].Length.ToString() + "-stellige Abteilungsnummer");
                            typ.RemoveAt(0);
                            teile.RemoveAt(0);
                        }
                        else if (typ[0] == "1" && typ[1] == "1" && typ[2] == "1" && typ[3] == "X" && SettingTafelMode == TafelMode.Bezeichnung)
                        {
                            result.Add("Signalnummer 3-stellig und Abschnittsnummer");
                        }
                    }
                    else if (typ.Count == 5)
                    {
                        if (typ[0] == "1" && typ[1].Replace("Hs", "A") == "A" && typ[2] == "1" && typ[3] == "1" && typ[4] == "1")
                        {
                            result.Add("Fernstellbezirk + Kennbuchstabe + 3-stellige Nummer");
                        }
                        else if (typ[0].Replace("Hs", "A") == "A" && typ[1] == "1" && typ[2] == "-" && typ[3] == "1" && typ[4] == "1")
                        {
                            result.Add("Kennbuchstabe + 2 2-stellige Gleisnummern");
                            result.Add((teile[2] == "-" ? "Bindestrich" : "Schrägstrich"));
                            typ.RemoveAt(2);
                            teile.RemoveAt(2);
                            // For "A1-23" the parts after the edits are A, Leerstelle, 1, 2, 3.
                            teile.Insert(1, "Leerstelle");
                        }
                        else if (typ[0].Replace("Hs", "A") == "A" && typ[1] == "1" && typ[2] == "1" && typ[3] =="-" && typ[4] == "1")
                        {
                            result.Add("Kennbuchstabe + 2 2-stellige Gleisnummern");
                            result.Add((teile[3] == "-" ? "Bindestrich" : "Schrägstrich"));
                            typ.RemoveAt(3);
                            teile.RemoveAt(3);
                            // The space goes where the separator was. For "A12-3" the parts become
                            // A, 1, 2, Leerstelle, 3.
                            teile.Insert(3, "Leerstelle");
                        }
                    }
                    else if (typ.Count == 6)
                    {
                        if (typ[0].Replace("Hs", "A") == "A" && typ[1] == "1" && typ[2] == "1" && typ[3] == "-" && typ[4] == "1" && typ[5] == "1")
                        {
                            result.Add("Kennbuchstabe + 2 2-stellige Gleisnummern");
                            result.Add((teile[3] == "-" ? "Bindestrich" : "Schrägstrich"));
                            typ.RemoveAt(3);
                            teile.RemoveAt(3);
                        }
                    }
                }
                // Parts are appended only when a pattern produced a description, so a failed match
                // stays empty.
                if (result.Count != 0)
                {
                    result.AddRange(teile);
                }
                return result;
            }
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            // Setting this text may already refresh the list through
            // txtGenerateOwnFile_TextChanged when the box is checked. The refresh below also
            // covers the unchecked case and a guess that leaves the text unchanged.
            txtGenerateOwnFile.Text = SignalBeschriftungsData.GuessStringFromSignalbeschr(txtName.Text);

            txtAssistent.Text = "";
            List<string> beschriftung = BeschriftungResults;
            txtAssistent.Text = String.Join(Environment.NewLine, beschriftung.ToArray());
        }

        /// <summary>
        /// One entry per line of txtAssistent. The user may edit that box, so the result need not
        /// equal the computed list.
        /// </summary>
        public string[] AssistentAuswahl
        {
            get
            {
                // RemoveEmptyEntries drops the trailing empty line.
                return txtAssistent.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
            set
            {
                // The trailing newline keeps a round trip through the getter yielding the same
                // non-empty entries.
                txtAssistent.Text = String.Join(Environment.NewLine, value) + Environment.NewLine;
            }
        }

        public string NameAuswahl
        {
            get
            {
                return txtName.Text;
            }
            set
            {
                txtName.Text = value;
            }
        }

        /// <summary>
        /// Assigning a new value raises chbGenerateOwnFile_CheckedChanged, which updates the static
        /// buffer and refills the list.
        /// </summary>
        public bool UseGenerateOwnFile
        {
            get
            {
                return chbGenerateOwnFile.Checked;
            }
            set
            {
                chbGenerateOwnFile.Checked = value;
            }
        }

        public string GenerateOwnFilePattern
        {
            get
            {
                return txtGenerateOwnFile.Text;
            }
            set
            {
                txtGenerateOwnFile.Text = value;
            }
        }

        /// <summary>
        /// Same codes as bufferedGenerateOwnFileSize.
        /// </summary>
        public int GenerateOwnFileSize
        {
            get
            {
                if (rbSizeGross.Checked)
                    return 3;
                if (rbSizeMittel.Checked)
                    return 2;
                if (rbSizeKlein.Checked)
                    return 1;
                // With no button checked, the value is reported as small.
                return 1;
            }
            set
            {
                // Values outside 1 to 3 uncheck all three buttons, and the getter then returns 1.
                // Each assignment raises CheckedChanged. For 2, the buffer is briefly 1 while
                // nothing is checked, then becomes 2.
                rbSizeGross.Checked = (value == 3);
                rbSizeMittel.Checked = (value == 2);
                rbSizeKlein.Checked = (value == 1);
            }
        }

        /// <summary>
        /// Raised with the form as sender; nothing happens when no handler is attached.
        /// </summary>
        public event EventHandler RaiseEnde;
        private void btnEnde_Click(object sender, EventArgs e)
        {
            if (RaiseEnde != null)
                RaiseEnde(this, e);
        }

        /// <summary>
        /// Raised with the form as sender, so the host can read the public properties and move on.
        /// </summary>
        public event EventHandler RaiseWeiter;
        private void btnWeiter_Click(object sender, EventArgs e)
        {
            if (RaiseWeiter != null)
                RaiseWeiter(this, e);
        }

        /// <summary>
        /// The designer's default path is relative to the data directory.
        /// </summary>
        public string PfadAuswahl
        {
            get
            {
                return txtDestPath.Text;
            }
            set
            {
                txtDestPath.Text = value;
            }
        }


        private void chbGenerateOwnFile_CheckedChanged(object sender, EventArgs e)
        {
            // Stored before anything else, so a form opened later starts with this state.
            bufferedUseGenerateOwnFile = chbGenerateOwnFile.Checked;
            txtGenerateOwnFile.Enabled = chbGenerateOwnFile.Checked;
            lblDestPath.Enabled = chbGenerateOwnFile.Checked;
            txtDestPath.Enabled = chbGenerateOwnFile.Checked;
            rbSizeGross.Enabled = chbGenerateOwnFile.Checked;
            rbSizeMittel.Enabled = chbGenerateOwnFile.Checked;
            rbSizeKlein.Enabled = chbGenerateOwnFile.Checked;
            // Both branches produce the same list that BeschriftungResults would give for the new
            // state. The first branch reaches it through the pattern handler.
            if (txtGenerateOwnFile.Enabled)
            {
                txtGenerateOwnFile_TextChanged(sender, e);
            }
            else
            {
                txtAssistent.Text = "";
                List<string> beschriftung = BeschriftungResults;
                txtAssistent.Text = String.Join(Environment.NewLine, beschriftung.ToArray());
            }
        }

        private void txtGenerateOwnFile_TextChanged(object sender, EventArgs e)
        {
            // In label mode the pattern box does not influence the list, so changes are ignored.
            if (!chbGenerateOwnFile.Checked)
                return;

            txtAssistent.Text = "";
            List<string> beschriftung = BeschriftungResults;
            txtAssistent.Text = String.Join(Environment.NewLine, beschriftung.ToArray());
        }


        /// <summary>
        /// The size choice is 3 for large, 2 for medium, and anything else for small. The target
        /// file lives in the first entry of the data directory list, which the error message calls
        /// the own data directory.
        /// </summary>
        public static void PrepareOwnFile(string generateOwnFileSyntax, int size, string saveDirWithStartingSlash)
        {
            string[] zusidatenordner = Datei.GetZusiDataDirs();

            Directory.CreateDirectory(zusidatenordner[0]
                    + @"\Signals\Deutschland\Signalbeschriftung"
                );

            // The label model files are written before the ownership check below. An exception
            // there leaves these files in place.
            SignalBeschriftungsData.WriteToStandardFileResult geschriebeneDateien = SignalBeschriftungsData.WriteToStandardFile(SignalBeschriftungsData.FromString(generateOwnFileSyntax), saveDirWithStartingSlash);


            string path;
            if (size == 3)
                path = geschriebeneDateien.GrossRelativFileName;
            else if (size == 2)
                path = geschriebeneDateien.MittelRelativFileName;
            else
                path = geschriebeneDateien.KleinRelativFileName;


            // An existing target file is replaced only if it carries the tool marker. This keeps a
            // hand-made file from being overwritten.
            if (File.Exists(zusidatenordner[0]
                    + @"\Signals\Deutschland\Signalbeschriftung\Sigbeschr_Buchstabe.signal.xml"
                ))
            {
                // datei schon in Mapping... Prüfen, ob es unsere Datei ist.

                string ignorierdatei = File.ReadAllText(zusidatenordner[0]
                        + @"\Signals\Deutschland\Signalbeschriftung\Sigbeschr_Buchstabe.signal.xml",
                        Encoding.UTF8
                    );

                string autordaten = "<AutorEintrag AutorID=\"-1\" AutorName=\"Tool-generiert\"/>";

                if (!ignorierdatei.Contains(autordaten))
                {
                    throw new IOException("Datei Sigbeschr_Buchstabe.signal.xml im eigenen Datenverzeichnis ist nicht Toolgeneriert. - Abbruch, um Beschädigungen zu vermeiden.");
                }

                File.Delete(zusidatenordner[0]
                    + @"\Signals\Deutschland\Signalbeschriftung\Sigbeschr_Buchstabe.signal.xml"
                    );
            }

            // Starts with the same text the ownership check looks for, so later runs and
            // UnPrepareOwnFile recognise the written file.
            string autordatenraw = @"<AutorEintrag AutorID=""-1"" AutorName=""Tool-generiert""/>" + "\r\n</Info>";
            // Uses the template from the first data directory that contains it.
            string datei = File.ReadAllText(Datei.TryFindFirstExistingFile(zusidatenordner, @"\Signals\Deutschland\Signalbeschriftung\Beschriftungen\Sigbeschr-0.signal.xml"), Encoding.UTF8);
            // Points the template's large model reference to the file chosen by size.
            string dateiwt = datei.Replace(@"Signals\Deutschland\Signalbeschriftung\Beschriftungen\Gross\Sigbeschr_0.lod.ls3", path);
            // String.Replace inserts the marker before every "</Info>" in the template.
            string dateiwt2 = dateiwt.Replace("</Info>", autordatenraw);
            File.WriteAllText(zusidatenordner[0]
                    + @"\Signals\Deutschland\Signalbeschriftung\Sigbeschr_Buchstabe.signal.xml",
                    dateiwt2, 
                    Encoding.UTF8
                );
        }


        /// <summary>
        /// Deletes the marked target file from the first data directory. When the file is absent,
        /// nothing happens. An unmarked file raises IOException and is kept.
        /// </summary>
        public static void UnPrepareOwnFile(string generateOwnFileSyntax)
        {
            string[] zusidatenordner = Datei.GetZusiDataDirs();

            if (File.Exists(zusidatenordner[0]
                    + @"\Signals\Deutschland\Signalbeschriftung\Sigbeschr_Buchstabe.signal.xml"
                ))
            {
                // datei schon in Mapping... Prüfen, ob es unsere Datei ist.

                string ignorierdatei = File.ReadAllText(Datei.TryFindFirstExistingFile(zusidatenordner, @"\Signals\Deutschland\Signalbeschriftung\Sigbeschr_Buchstabe.signal.xml"),
                        Encoding.UTF8
                    );

                string autordaten = "<AutorEintrag AutorID=\"-1\" AutorName=\"Tool-generiert\"/>";

                if (!ignorierdatei.Contains(autordaten))
                {
                    throw new IOException("Datei Sigbeschr_Buchstabe.signal.xml im eigenen Datenverzeichnis ist nicht Toolgeneriert. - Abbruch, um Beschädigungen zu vermeiden.");
                }

                File.Delete(zusidatenordner[0]
                    + @"\Signals\Deutschland\Signalbeschriftung\Sigbeschr_Buchstabe.signal.xml"
                    );
            }
        }

        private void rbSizeGross_CheckedChanged(object sender, EventArgs e)
        {
            // Runs for both the newly checked and the newly unchecked button, so the buffer
            // follows the current choice.
            bufferedGenerateOwnFileSize = GenerateOwnFileSize;
        }

        private void rbSizeMittel_CheckedChanged(object sender, EventArgs e)
        {
            bufferedGenerateOwnFileSize = GenerateOwnFileSize;
        }

        private void rbSizeKlein_CheckedChanged(object sender, EventArgs e)
        {
            bufferedGenerateOwnFileSize = GenerateOwnFileSize;
        }
    }
}
