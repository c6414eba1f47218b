using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace ZusiCLIProject.FileLibrary.Zusi3
{
    /// <summary>
    /// <para xml:lang="de-DE">Facade für einen Buchfahrplan</para>
    /// <para>Facade for a row</para>
    /// </summary>
    public class Buchfahrplan : IFormattable
    {
        #region fields
        /// <summary>
        /// <para xml:lang="de-DE">Gattung, die als erster Eintrag in der Kopfzeile steht</para>
        /// <para>1st entry in the header line</para>
        /// </summary>
        [XmlAttribute]
        public string Gattung { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">Nummer, die als zweiter Eintrag in der Kopfzeile steht</para>
        /// <para>2nd entry in the header line</para>
        /// </summary>
        [XmlAttribute]
        public string Nummer { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">Zuglaufbezeichnung</para>
        /// <para>Name in the form of "A - B"</para>
        /// </summary>
        [XmlAttribute]
        public string Zuglauf { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">Konkatenation aus der Traktions-BR für Zuege ohne EVU-Tausch und BRa+BRb für Zuege mit EVU-Tausch</para>
        /// <para>Concatenation of traction-BR for trains without change of Railway Undertakings (NOT FULLY TRANSLATED)</para>
        /// </summary>
        [XmlAttribute]
        public string BR { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">Masse in kg</para>
        /// <para>Mass in kg</para>
        /// </summary>
        [XmlAttribute]
        public float Masse { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">eingespeistes Buch.Spmax</para>
        /// <para>inserted Buch.Spmax</para>
        /// </summary>
        [XmlAttribute]
        public float spMax { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">Mbr in % als 0-1 von der BR</para>
        /// <para>A-Brake in % as 0-1</para>
        /// </summary>
        [XmlAttribute]
        public float Bremsh { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">im Auto-Bremsmanöver automatisch ermittelte Mbr</para>
        /// <para>A-Brake in % as 0-1</para>
        /// </summary>
        [XmlAttribute]
        public float MBrh { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">MBrh, falls gesetzt, sonst Bremsh</para>
        /// <para>MBrh if set, otherwise Bremsh</para>
        /// </summary>
        [XmlIgnore]
        public float MBrAuto
        {
            // A zero or negative MBrh counts as unset.
            get { return MBrh <= 0f ? Bremsh : MBrh; }
        }

        /// <summary>
        /// <para xml:lang="de-DE">Fahrzeuglänge in m</para>
        /// <para>Length of train</para>
        /// </summary>
        [XmlAttribute]
        public float Laenge { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">Postion Anfang des Zuges vor der ersten Haltmarke des Buchfahrplans in km</para>
        /// <para>Position start of train in km (NOT FULLY TRANSLATED)</para>
        /// </summary>
        [XmlAttribute]
        public float kmStart { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">Zwangsbremsstellung aus dem Buchfahrplanformular (0 = überhaupt nicht gesetzt im Buch-Formular, 1 = G, 2 = P, 3 = P+Mg, 4 = R, 5 = R+Mg)</para>
        /// <para>Forced brake position: 0 = not set within the dialog, 1 = G, 2 = P, 3 = P+Mg, 4 = R, 5 = R+Mg</para>
        /// </summary>
        [XmlAttribute]
        public int BremsstellungZug { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">für das XML</para>
        /// <para>XML-Attribute replacement</para>
        /// </summary>
        [XmlAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Bremsstellung
        {
            get { return null; }
            // Only the setter does work. The getter returns null, so the serializer writes no
            // attribute and the value round-trips through BremsstellungZug.
            set { BremsstellungZug = int.Parse(value); }
        }          
        /// <summary>
        /// <para xml:lang="de-DE">Zusatzspalte aktiv?</para>
        /// <para>Additional column active?</para>
        /// </summary>
        [XmlIgnore]
        public bool GNTSpalte { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">für das XML</para>
        /// <para>XML-Attribute replacement</para>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("GNTSpalte")]
        public int GNTSpalteIntern
        {
            get { return GNTSpalte ? 1 : 0; }
            // Any nonzero value reads as true.
            set { GNTSpalte = !(value == 0); }
        }
        /// <summary>
        /// <para xml:lang="de-DE">Wirbelstrombremse limitiert das Bremsverhalten</para>
        /// <para>Eddy current brake</para>
        /// </summary>
        [XmlIgnore]
        public bool Wirbelstrombremse { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">für das XML</para>
        /// <para>XML-Attribute replacement</para>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("Wirbelstrombremse")]
        public int WirbelstrombremseIntern
        {
            get { return Wirbelstrombremse ? 1 : 0; }
            set { Wirbelstrombremse = !(value == 0); }
        }
        /// <summary>
        /// <para xml:lang="de-DE">Länge der Lok</para>
        /// <para>Length of train</para>
        /// </summary>
        [XmlAttribute]
        public float LaengeLoks { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">Verkehrstage im ZusiMarker-19 oder alten oder noch alteren Format (TA/MO/DI/MI/DO/FR/SA/SO/FE/WF)</para>
        /// <para>Exchange days</para>
        /// </summary>
        [XmlAttribute]
        public string Verkehrstage { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">90 % der Achsen müssen gebremst sein</para>
        /// <para>90 % of the axles must be braked</para>
        /// </summary>
        [XmlIgnore]
        public bool MindestAchsenGebremst { get; set; }

        /// <summary>
        /// <para xml:lang="de-DE">für das XML</para>
        /// <para>XML-Attribute replacement</para>
        /// </summary>
        [XmlAttribute("MindestAchsenGebremst")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int MindestAchsenGebremstIntern
        {
            get { return MindestAchsenGebremst ? 1 : 0; }
            set { MindestAchsenGebremst = !(value == 0); }
        }
        /// <summary>
        /// <para xml:lang="de-DE">wenn die Streckenmaximalgeschwindigkeit in keinem Abschnitt der Strecke überschritten wird</para>
        /// <para>Mass groups (NOT FULLY TRANSLATED)</para>
        /// </summary>
        [XmlIgnore]
        public bool Grenzlast { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">für das XML</para>
        /// <para>XML-Attribute replacement</para>
        /// </summary>
        [XmlAttribute("Grenzlast")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int GrenzlastIntern
        {
            get { return Grenzlast ? 1 : 0; }
            set { Grenzlast = !(value == 0); }
        }

        /// <summary>
        /// <para xml:lang="de-DE">Verknüpfte .fpn-Datei</para>
        /// <para>Path to .fpn file</para>
        /// </summary>
        [XmlElement("Datei_fpn")]
        public Datei DateiFpn { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">Verknüpfte .trn-Datei</para>
        /// <para>Path to .trn file</para>
        /// </summary>
        [XmlElement("Datei_trn")]
        public Datei DateiTrn { get; set; }
        /// <summary>
        /// <para xml:lang="de-DE">Zeilen des Buchfahrplans</para>
        /// <para>Lines of the row</para>
        /// </summary>
        [XmlElement("FplZeile")]
        public FplZeile[] Zeilen { get; set; }

        #endregion
        #region temporary data structures
        private static Dictionary<string, string> neutralToGerman = null;
        private static Dictionary<string, string> neutralToCurrent = null;

        #region static conversion tables
        private static string[] trHData = new string[] { "Strecke", "forts.", "Zlok", "Last", "Mindestbr", "tgl" };
        #endregion

        #endregion
        #region static usefull utilities

        /// <summary>
        /// <para xml:lang="de-DE">ersetzt Wörter anhand der Übersettungsdatei, welche natürlich vorher geöffnet werden muss</para>
        /// <para>Translation</para>
        /// </summary>
        /// <param name="german">
        /// <para xml:lang="de-DE">deutsches Wort</para>
        /// <para>German</para>
        /// </param>
        private static string trH(string german)
        {   
           // The header words listed in trHData are replaced inside the whole format string, so
           // placeholders such as {0:Nummer} survive untouched.
           return TranslatorConditionalReplace(german, "Buchfahrplan.Header", trHData);
        }

        /// <summary>
        /// <para xml:lang="de-DE">ersetze BRemsstellung-Codes in menschlereadbare BRemsstellungen</para>
        /// <para>Converts BRemsstellung codes to human-readable BRemsstellungen</para>
        /// </summary>
        public static string BremsstellungToString(int bremsstellung, bool deleteRP, bool deleteMg, bool wirbelstrombremse)
        {
            if (!deleteRP && !deleteMg && wirbelstrombremse)
            {
                // Codes outside 1–5 are printed as the bare number.
                if (bremsstellung <= 0 || bremsstellung > 5)
                    return bremsstellung + "";
                else
                    return new[] { "?", "G+WB", "P+WB", "P+WB", "R+WB", "R+WB" }[bremsstellung];
            }
            else if (!deleteRP && !deleteMg)
            {
                if (bremsstellung <= 0 || bremsstellung > 5)
                    return bremsstellung + "";
                else
                    return new[] { "?", "G", "P", "P+Mg", "R", "R+Mg" }[bremsstellung];
            }
            else if (!deleteRP && wirbelstrombremse)
                return "WB";
            else if (!deleteRP)
            {
                if (bremsstellung <= 0 || bremsstellung > 5)
                    return bremsstellung + "";
                else
                    return new[] { "?", "G", "P", "Mg", "R", "Mg" }[bremsstellung];
            }
            else if (wirbelstrombremse)
                return "WB";
            else
            {
                if (bremsstellung <= 0 || bremsstellung > 5)
                    return bremsstellung + "";
                else
                    return new[] { "?", "G", "R/P", "R/P", "R/P", "R/P" }[bremsstellung];
            }
        }
        /// <summary>
        /// <para xml:lang="de-DE">ersetzt pro Übersetzungsspalte 1 Wort in der Übersetzungsdatei, behält aber die Übersetzungstabelle vollständig vollständig</para>
        /// <para>Capture</para>
        /// </summary>
        public static string TranslatorConditionalReplace(string german, string prefix, string[] words)
        {
            // With no loaded table the text is returned unchanged and nothing is captured.
            if (neutralToCurrent == null)
                return german;

            foreach (string word in words)
            {
                // Dots and spaces are removed from the key. For example, "forts." becomes
                // "Buchfahrplan.Header.forts".
                string key = prefix + "." + word.Replace(".", "").Replace(" ", "");
                string replaced;
                if (neutralToCurrent.TryGetValue(key, out replaced))
                    german = german.Replace(word, replaced);
                if (neutralToGerman != null)
                    if (!neutralToGerman.ContainsKey(key))
                        neutralToGerman.Add(key, word);
            }

            return german;
        }

        /// <summary>
        /// <para xml:lang="de-DE">Aktiviert die Übersettungsengine</para>
        /// <para>Load translations from a file</para>
        /// </summary>
        /// <param name="file">
        /// <para xml:lang="de-DE"> übersettete Datei</para>
        /// <para>Translated file</para>
        /// </param>
        public static void TranslationLoadFile(string file)
        {
            neutralToCurrent = new Dictionary<string, string>();
            string content = System.IO.File.ReadAllText(file, Encoding.UTF8);
            // Lines without " = ", or with more than one, are ignored. A duplicate key throws from
            // Dictionary.Add.
            string[] lines = content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string[] parts = line.Split(new[] { " = " }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                    neutralToCurrent.Add(parts[0].Trim(), parts[1].Trim());
            }
        }

        /// <summary>
        /// <para xml:lang="de-DE">startet die Erstellung einer erste übersetzten Datei</para>
        /// <para>Start conversion engine for translated file</para>
        /// </summary>
        public static void TranslationStartCapture()
        {
            if (neutralToCurrent == null)
                neutralToCurrent = new Dictionary<string, string>();
            // An empty neutralToCurrent is created so that TranslatorConditionalReplace does not
            // return early and every word gets captured.
            neutralToGerman = new Dictionary<string, string>();
        }

        /// <summary>
        /// <para xml:lang="de-DE">Speichert eine originale Übersetzungstabelle</para>
        /// <para>Save captured</para>
        /// </summary>
        public static void TranslationSaveCapture(string file)
        {
            List<string> lines = new List<string>();
            lines.Add("# Generated from Buchfahrplan Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            foreach (var pair in neutralToGerman)
            {
                lines.Add("" + pair.Key + " = " + pair.Value);
            }
            lines.Add("");
            System.IO.File.WriteAllText(file, string.Join(Environment.NewLine, lines.ToArray()), Encoding.UTF8);
        }
        #endregion

        #region ToXXXsString
        /// <summary>
        /// <para xml:lang="de-DE">erstellt einen Buchfahrplankopf im DE-2006-Format *nicht zur Übersetzung freigegeben*</para>
        /// <para>Create a row in DE2006 format (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        public string ToDE2006String(bool showStyle, bool deleteRP, bool deleteMg, bool deleteLok)
        {
            string headerStyle = showStyle ? "\tno-width-calculation,header,multipage-repeat-clear" : "";
            // The continuation line is hidden on the first page and repeated on later pages.
            string secondPageLine1 = showStyle ? Environment.NewLine + trH("{0:Gattung} {0:Nummer} forts.") + "\tinvisible,no-width-calculation,header,multipage-repeat-clear,multipage-repeat,multipage-visible,multipage-do-width-calculation" : "";
            string minimum90Axle = this.MindestAchsenGebremst ? (headerStyle + Environment.NewLine + "Mindestens 90 % der Achsen des Wagenzuges müssen gebremst sein") : "";
            return string.Format(
                trH("Strecke {0:Zuglauf}") + headerStyle + Environment.NewLine
                + "{0:Gattung} {0:Nummer}" + headerStyle + Environment.NewLine
                + "{0:Verkehrstage.}\tTfz {0:BR}\t{0:MasseT,0} t{0:.GL}\t{0:Laenge,0} m\tMbr {0:MBrH,0} {0:Bremsstellung}" + headerStyle + Environment.NewLine
                + "{0:VmaxKmh,0} km/h" + minimum90Axle + headerStyle + secondPageLine1, new FormatedZuglauf(this, deleteRP, deleteMg, deleteLok));
        }

        /// <summary>
        /// <para xml:lang="de-DE">erstellt einen Buchfahrplankopf im Debug-Format *nicht zur Übersetzung freigegeben*</para>
        /// <para>Create a row in Debug format (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        public string ToDebugString(bool showStyle, bool deleteRP, bool deleteMg, bool deleteLok)
        {
            string headerStyle = showStyle ? "\tno-width-calculation,header,multipage-repeat-clear" : "";
            string secondPageLine1 = showStyle ? Environment.NewLine + trH("{0:Gattung} {0:Nummer} forts.") + "\tinvisible,no-width-calculation,header,multipage-repeat-clear,multipage-repeat,multipage-visible,multipage-do-width-calculation" : "";
            string minimum90Axle = this.MindestAchsenGebremst ? (headerStyle + Environment.NewLine + "Mindestens 90 % der Achsen des Wagenzuges müssen gebremst sein") : "";
            return string.Format("{0:Gattung} {0:Nummer} {0:Verkehrstage.}\t{0:Zuglauf}\tDebug" + headerStyle + Environment.NewLine
                + "Tfz {0:BR}\t{0:MasseT,0} t{0:.GL}\t{0:Laenge,0} m\tMbr {0:MBrH,0} {0:Bremsstellung}\t{0:VmaxKmh,0} km/h\tStart: km {0:kmStart,0.0}" + minimum90Axle + headerStyle + secondPageLine1, new FormatedZuglauf(this, deleteRP, deleteMg, deleteLok));
        }
        /// <summary>
        /// <para xml:lang="de-DE">erstellt einen Buchfahrplankopf im DE-1979-Format *nicht zur Übersetzung freigegeben*</para>
        /// <para>Create a row in DE1979 format (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        public string ToDE1979String(bool showStyle, bool deleteRP, bool deleteMg)
        {
            string headerStyle = showStyle ? "\tno-width-calculation,header,multipage-repeat-clear" : "";
            string secondPageLine1 = showStyle ? Environment.NewLine + trH("{0:Gattung} {0:Nummer} forts.") + "\tinvisible,no-width-calculation,header,multipage-repeat-clear,multipage-repeat,multipage-visible,multipage-do-width-calculation" : "";
            string minimum90Axle = this.MindestAchsenGebremst ? (headerStyle + Environment.NewLine + "Mindestens 90 % der Achsen des Wagenzuges müssen gebremst sein") : "";
            return string.Format("{0:Gattung} {0:Nummer} {0:Zuglauf}" + headerStyle + Environment.NewLine
                + "Tfz {0:BR}\t{0:MasseT,0} t{0:.GL}\tMbr {0:MBrH,0} {0:Bremsstellung}" + headerStyle + Environment.NewLine
                + "{0:VmaxKmh,0} km/h" + minimum90Axle + headerStyle + secondPageLine1, new FormatedZuglauf(this, deleteRP, deleteMg, false));
        }

        /// <summary>
        /// <para xml:lang="de-DE">erstellt einen Buchfahrplankopf im DE-1965-Format *nicht zur Übersetzung freigegeben*</para>
        /// <para>TDE-1965-Format .de-1965 (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        public string ToDE1965String(bool showStyle)
        {
            return ToDE1965String(showStyle, ZuggattungsnummernDefault);
        }

        /// <summary>
        /// <para xml:lang="de-DE">erstellt einen Buchfahrplankopf im DE-1965-Format *nicht zur Übersetzung freigegeben*</para>
        /// <para>TDE-1965-Format .de-1965 (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        public string ToDE1965String(bool showStyle, KeyValuePair<string, string>[] stl)
        {
            string converted = "";
            if (stl != null)
            {
                var outputs = new List<string>();
                foreach (var kvp in stl)
                {
                    if (kvp.Key == this.Gattung)
                        outputs.Add(kvp.Value);
                }
                if (outputs.Count > 0)
                    converted = " (" + outputs[System.Math.Abs(this.Nummer.GetHashCode()) % outputs.Count] + ")";               
            }
            
            string headerStyle = showStyle ? "\tno-width-calculation,header,multipage-repeat-clear" : "";
            string url = showStyle ? "@[@" : "";
            string urlEnd = showStyle ? "@]@" : "";
            string minimum90Axle = this.MindestAchsenGebremst ? (headerStyle + Environment.NewLine + "Mindestens 90 % der Achsen des Wagenzuges müssen gebremst sein") : "";
            string secondPageLine1 = showStyle ? Environment.NewLine + trH("{0:Gattung} {0:Nummer} forts.") + "\tinvisible,no-width-calculation,header,multipage-repeat-clear,multipage-repeat,multipage-visible,multipage-do-width-calculation" : "";
            return string.Format("\t{0:Gattung} {0:Nummer} {0:Verkehrstage} {1}\t" + (headerStyle) + Environment.NewLine
                + "{0:Zuglauf}" + (headerStyle) + Environment.NewLine
                + trH("Zlok {0:BR}\tLast "+url+"{0:MasseT,0} t"+urlEnd+"{0:.GL}\t{0:MBrH,0} Mindestbr") + minimum90Axle + (headerStyle) + secondPageLine1, new FormatedZuglauf(this, false, false, false), converted);
        }

        /// <summary>
        /// <para xml:lang="de-DE">erstellt einen Buchfahrplankopf im AT-Format *nicht zur Übersetzung freigegeben*</para>
        /// <para>Create a row in at-format .at (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        public static string ToATString(bool showStyle, bool deleteRP, bool deleteMg, Buchfahrplan left, Buchfahrplan right, Buchfahrplan centerOrNull, LineStringConversionSettings gntSettings)
        {
            Buchfahrplan bfl;
            if (left != null)
                bfl = left;
            else if (right != null)
                bfl = right;
            else
                bfl = centerOrNull;

            // The auto settings come from the first train present, in the order left, right,
            // center.
            LineStringConversionSettings conv = bfl.ApplyAuto(gntSettings);
            return ToATString(showStyle, deleteRP, deleteMg, left, right, centerOrNull, conv.Use1ab2abAlways);
        }

        /// <summary>
        /// <para xml:lang="de-DE">erstellt einen Buchfahrplankopf im AT-Format *nicht zur Übersetzung freigegeben*</para>
        /// <para>Create a row in at-format .at (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        public static string ToATString(bool showStyle, bool deleteRP, bool deleteMg, Buchfahrplan left, Buchfahrplan right, Buchfahrplan centerOrNull, bool gnt)
        {
            string s;
            if (left != null)
                s = left.ToATString(showStyle, deleteRP, deleteMg, true, right, gnt);
            else if (right != null)
                s = right.ToATString(showStyle, deleteRP, deleteMg, false, left, gnt);
            else
                s = centerOrNull.ToATString(showStyle, deleteRP, deleteMg, false, centerOrNull, gnt);
            return s;
        }

        /// <summary>
        /// <para xml:lang="de-DE">erstellt einen Buchfahrplankopf im AT-Format *nicht zur Übersetzung freigegeben*</para>
        /// <para>Create a row in at-format .at (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        public string ToATString(bool showStyle, bool deleteRP, bool deleteMg, bool isFirst, Buchfahrplan otherOrNull, LineStringConversionSettings gntSettings)
        {
            return ToATString(showStyle, deleteRP, deleteMg, isFirst, otherOrNull, this.ApplyAuto(gntSettings).Use1ab2abAlways);
        }

        /// <summary>
        /// <para xml:lang="de-DE">erstellt einen Buchfahrplankopf im AT-Format *nicht zur Übersetzung freigegeben*</para>
        /// <para>Create a row in at-format .at (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        public string ToATString(bool showStyle, bool deleteRP, bool deleteMg, bool isFirst, Buchfahrplan otherOrNull, bool gnt)
        {
            string headerStyle = showStyle ? "\tno-width-calculation,header,b,multipage-repeat-clear,multipage-repeat" : "";

            string headerStyle1 = showStyle ? "\tno-width-calculation.l,font-height-lines-2-5,b,advanced-width-calculation-1-3. . !colored.colored,b"+(gnt?".colored.colored":"")+".colored! . .r,font-height-lines-2-5,b,advanced-width-calculation-3-1." : "";

            string tb = showStyle ? "\tno-width-calculation.l. . !colored.colored,b"+(gnt?",advanced-width-calculation-1-4.colored.colored":",advanced-width-calculation-1-2")+".colored! . .r." : "";

            string tb_des = showStyle ? "\tno-width-calculation.l. . !colored.colored,b,ul"+(gnt?".colored.colored":"")+".colored! . .r." : "";
            string gntTabs = gnt ? "\t\t" : "";
            string format = "{0:Gattung} {0:Nummer} {0:Bremsstellung}\t\t{1:Gattung} {1:Nummer} {1:Bremsstellung}" + (headerStyle) + Environment.NewLine
                + "{0:NummerShort}\t\t\t\tTfz {2}" + (gntTabs) +"\t\t\t\t{1:NummerShort}"+(headerStyle1) + Environment.NewLine
                + "\t\t\t\tVmax = {3} km/h"+(gntTabs)+"\t\t\t\t"+(tb) + Environment.NewLine
                + "\t\t\t\t{4}"+ (gntTabs) +"\t\t\t\t"+(tb_des);
            return string.Format(format,
                new FormatedZuglauf(isFirst ? this : otherOrNull, deleteRP, deleteMg, false), new FormatedZuglauf(!isFirst ? this : otherOrNull, deleteRP, deleteMg, false), 
                otherOrNull != null && BR != otherOrNull.BR ? isFirst ? BR + " / " + otherOrNull.BR : otherOrNull.BR + " / " + BR : BR,
                otherOrNull != null && spMax != otherOrNull.spMax ? (isFirst ? (spMax * 3.6).ToString("0") + " / " + (otherOrNull.spMax * 3.6).ToString("0") : (otherOrNull.spMax * 3.6).ToString("0") + " / " + (spMax * 3.6).ToString("0")) : (spMax * 3.6).ToString("0"), FindFirstZugfunk());
        }
        /// <summary>
        /// <para xml:lang="de-DE">findet den ersten "auf Zugfunk achten"-Eintrag</para>
        /// <para>Searching the exchange at Zugfunk</para>
        /// </summary>
        public string FindFirstZugfunk()
        {
            if (Zeilen != null)
            {
                foreach (var z1 in Zeilen)
                {
                    if (!z1.ContainsIcon(1))
                        continue;
                    if (z1.FplName == null)
                        continue;
                    if (z1.FplName.FplNameText == null)
                        continue;
                    if (z1.FplName.FplNameText == "")
                        continue;
                    return z1.FplName.FplNameText;
                }

            }

            // This fixed text is used when no row carries icon 1 with a name.
            return "- ZF A - 62 -";
        }
        #endregion

        #region IFormattable Members
        /// <summary>
        /// <para xml:lang="de-DE">erstellt einen Zugkopf aus den gefunden Daten je nach format, zurzeit werden zwischen den beiden den Argumente ein Minus (-) als Trennzeichnen verwendet, davor und dahinter wird die Version eingefügt</para>
        /// <para>Create a row header guessing the given data differently for each format, concatenate the both arguments with a minus (-)</para>
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            string ourFormat = "de";
            // A format like "de-2006S" splits into the layout "de" and options "2006S". Without a
            // dash the whole string stays options and "de" is assumed.
            var formatEls = new List<string>((format ?? "").Split(new char[] {'-'}));
            if (formatEls.Count >= 2)
            {
                ourFormat = formatEls[0];
                formatEls.RemoveAt(0);
                format = string.Join("-", formatEls.ToArray());
            }
            if (ourFormat.ToLower() == "de")
            {
                int jahr;
                if (int.TryParse(format, out jahr))
                {
                    // Years before 1972 use 1965, before 1999 use 1979, otherwise 2006. A
                    // non-numeric option string falls back to 2006.
                    if (jahr < 1972)
                        return ToDE1965String((format ?? "").Contains("S"));
                    else if (jahr < 1999)
                        return ToDE1979String((format ?? "").Contains("S"), (format ?? "").Contains("B"), (format ?? "").Contains("M"));
                    else
                        return ToDE2006String((format ?? "").Contains("S"), (format ?? "").Contains("B"), (format ?? "").Contains("M"), (format ?? "").Contains("L"));
                }
                else return ToDE2006String((format ?? "").Contains("S"), (format ?? "").Contains("B"), (format ?? "").Contains("M"), (format ?? "").Contains("L"));
            
            }
            else if (ourFormat.ToLower() == "at")
            {
                return ToATString((format ?? "").Contains("S"), (format ?? "").Contains("B"), (format ?? "").Contains("M"), !(format ?? "").Contains("r"), null, (format ?? "").Contains("G"));
            
            }
            else
                throw new ArgumentOutOfRangeException("format");

        }

        /// <summary>
        /// <para xml:lang="de-DE">erstellt einen deutschen Buchfahrplankopf</para>
        /// <para>Create a row in German</para>
        /// </summary>
        public override string ToString()
        {
            return ToDE2006String(false, false, false, false);
        }

        #endregion

        /// <summary>
        /// <para xml:lang="de-DE">initialisiert den Zuggattungsnummernplan</para>
        /// <para>Load train numbers</para>
        /// </summary>
        public static KeyValuePair<string, string>[] ZuggattungsnummernDefault { get; set; }

        /// <summary>
        /// <para xml:lang="de-DE">lade den Zuggattungsnummernplan aus einer Datei</para>
        /// <para>Read train numbers from a file</para>
        /// </summary>
        public static KeyValuePair<string, string>[] LoadZuggattungsnummern(string filename)
        {
            string content = System.IO.File.ReadAllText(filename, Encoding.UTF8);
            var kvps = new List<KeyValuePair<string, string>>();
            foreach (var line in content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                var splits = line.Split(new[] { ";", "\t", "," }, StringSplitOptions.RemoveEmptyEntries);
                // Each line must have at least three fields. The value is the second and third
                // fields joined with a comma.
                kvps.Add(new KeyValuePair<string, string>(splits[0], splits[1] + "," + splits[2]));
            }
            return kvps.ToArray();
        }
        
        /// <summary>
        /// <para xml:lang="de-DE">nicht zur Übersetzung freigegeben</para>
        /// <para>DO NOT USE FOR 3RD PARTY</para>
        /// </summary>
        public static void Main()
        {
            if (System.IO.File.Exists("Zuggattungsnummern.csv"))
                ZuggattungsnummernDefault = LoadZuggattungsnummern("Zuggattungsnummern.csv");
            TranslationStartCapture();
            if (System.IO.File.Exists("Translation_English.txt"))
                TranslationLoadFile("Translation_English.txt");

            var engine = new BuchfahrplanLayoutEngine(true, 96);
            string[] testfiles = "Input\\RE11160.timetable.xml|Input\\IC3210.timetable.xml|Input\\MEr81607_81610.timetable.xml|Input\\IC981.timetable.xml|Input\\IC781.timetable.xml|Input\\EC21.timetable.xml|Input\\ICE501.timetable.xml|Input\\KT50375.timetable.xml|Input\\ME82807.timetable.xml|Input\\ME82811.timetable.xml|Input\\N5000.timetable.xml|Input\\N5006.timetable.xml|Input\\RE57236.timetable.xml|Input\\S66063_6064.timetable.xml|Input\\TfzfD83026.timetable.xml|Input\\Ueg69900.timetable.xml|Input\\RE3913.timetable.xml|Input\\RE10114.timetable.xml|Input\\S30636.timetable.xml|Input\\RB88094.timetable.xml|Input\\GM60130.timetable.xml|Input\\GM60131.timetable.xml|Input\\EK54080.timetable.xml|Input\\RE3910.timetable.xml|Input\\CS53106.timetable.xml|Input\\S11004_1013.timetable.xml|Input\\ICE12.timetable.xml|Input\\S3027_3034.timetable.xml|Input\\X-DekoDeutzerfeld_Gleis60.timetable.xml".Split(new char[] { '|' });
            
            bool useCache = false;
            
            if (useCache)
            {
                var content = System.IO.File.ReadAllText("content.txt");
                testfiles = content.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
            }
            Buchfahrplan bfSortFirst = null;
            Buchfahrplan bfSortSecond = null;
            Dictionary<string, string> uniqueCont = new Dictionary<string, string>(); 
            List<string> uniqueFound = new List<string>(); 
            if (!useCache)
                uniqueFound = null;
            else if (System.IO.File.Exists("content_unique.txt"))
            {
                var content = System.IO.File.ReadAllText("content_unique.txt");
                testfiles = content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                uniqueFound = null;
            }
            foreach (string testfile in testfiles)
            {
                using (FileStream fs = File.OpenRead(testfile))
                {
                    string name = testfile.Replace("R:\\Program Files (x86)\\Zusi\\3BestandOffiziell\\", "").Replace("C:\\Program Files (x86)\\Zusi\\3BestandOffiziell\\", "");
                    Zusi z1 = Zusi.Deserialize(fs);
                    foreach (var bfpl in z1.Buchfahrplaene)
                    {
                        Buchfahrplan bfSortSecondTmp = null;
                        if (bfpl.Nummer == "82807")
                            bfSortFirst = bfpl;
                        if (bfpl.Nummer == "82811")
                            bfSortSecondTmp = bfSortFirst;
                        if (bfpl.Nummer == "5000")
                            bfSortSecond = bfpl;
                        if (bfpl.Nummer == "5006")
                            bfSortSecondTmp = bfSortSecond;

                        if (uniqueFound != null)
                        {
                            // The full text of all four layouts is used as a key to skip
                            // timetables whose output duplicates an earlier one.
                            var allLayoutsText = EntrysToString(CreateDefaultDE1965Config(false), null, null, bfpl, true) + EntrysToString(CreateDefaultDE1979Config(false), null, null, bfpl, true) + EntrysToString(CreateDefaultDE2006Config(false), null, null, bfpl, true) + EntrysToString(CreateDefaultATConfig(false), null, null, bfpl, true);
                            if (uniqueCont.ContainsKey(allLayoutsText))
                            {
                                Console.WriteLine("NO.. {1} {0}", bfpl.Nummer, bfpl.Gattung);
                                continue;
                            }
                            else
                            {
                                Console.WriteLine("YES. {1} {0}", bfpl.Nummer, bfpl.Gattung);
                                Directory.CreateDirectory(Path.GetDirectoryName("BuchfplTempResults\\" + name));
                                if (!File.Exists("BuchfplTempResults\\" + name))
                                    File.Copy(testfile, "BuchfplTempResults\\" + name);
                                uniqueCont.Add(allLayoutsText, testfile);
                                uniqueFound.Add(testfile);
                            }
                        }
                        else
                            Console.WriteLine("{0:de-1965}", bfpl);
                        Directory.CreateDirectory(Path.GetDirectoryName("BuchfplTempResults\\" + name));
                        string s1965 = bfpl.ToFullContentDE1965String(true);
                        File.WriteAllText("BuchfplTempResults\\" + name + ".1965.csv", s1965, Encoding.UTF8);
                        string s1979 = bfpl.ToFullContentDE1979String(true);
                        File.WriteAllText("BuchfplTempResults\\" + name + ".1979.csv", s1979, Encoding.UTF8);
                        string s2006 = bfpl.ToFullContentDE2006String(true);
                        File.WriteAllText("BuchfplTempResults\\" + name + ".2006.csv", s2006, Encoding.UTF8);
                        string sAt = Buchfahrplan.ToFullContentATString(bfpl, bfSortSecondTmp, null, true);
                        File.WriteAllText("BuchfplTempResults\\" + name + ".at.csv", sAt, Encoding.UTF8);
                        string sDebug = bfpl.ToFullContentDebugString(true);
                        File.WriteAllText("BuchfplTempResults\\" + name + ".0debug.csv", sDebug, Encoding.UTF8);

                        int[] saegeArray;
                        Size size = engine.CalcSize(s2006, false, out saegeArray);
                        Bitmap image = engine.CreateBitmap(s2006, false, size, saegeArray);
                        using (image) using (FileStream png = File.Create("BuchfplTempResults\\" + name + ".2006.png")) image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                        image = engine.CreateBitmap(s1979, false);
                        using (image) using (FileStream png = File.Create("BuchfplTempResults\\" + name + ".1979.png")) image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                        // Double sawteeth apply only to the 1965 output and are reset straight
                        // after.
                        engine.DoppelteSaegezaehne = true;
                        image = engine.CreateBitmap(s1965, false);
                        engine.DoppelteSaegezaehne = false;
                        using (image) using (FileStream png = File.Create("BuchfplTempResults\\" + name + ".1965.png")) image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                        image = engine.CreateBitmap(sAt, false);
                        using (image) using (FileStream png = File.Create("BuchfplTempResults\\" + name + ".at.png")) image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                        image = engine.CreateBitmap(sDebug, false);
                        using (image) using (FileStream png = File.Create("BuchfplTempResults\\" + name + ".0debug.png")) image.Save(png, System.Drawing.Imaging.ImageFormat.Png);

                        var metafile = engine.CreateMetafile(s2006, false, size, saegeArray);
                        using (metafile.Meta) metafile.Save("BuchfplTempResults\\" + name + ".2006" + ".emf");
                        metafile = engine.CreateMetafile(s1979, false);
                        using (metafile.Meta) metafile.Save("BuchfplTempResults\\" + name + ".1979" + ".emf");
                        engine.DoppelteSaegezaehne = true;
                        metafile = engine.CreateMetafile(s1965, false);
                        engine.DoppelteSaegezaehne = false;
                        using (metafile.Meta) metafile.Save("BuchfplTempResults\\" + name + ".1965" + ".emf");

                        metafile = engine.CreateMetafile(sAt, false);
                        using (metafile.Meta) metafile.Save("BuchfplTempResults\\" + name + ".at.emf");
                        metafile = engine.CreateMetafile(sDebug, false);
                        using (metafile.Meta) metafile.Save("BuchfplTempResults\\" + name + ".0debug.emf");
                    }
                }
            }
            if (uniqueFound != null)
                System.IO.File.WriteAllText("content_unique.txt", string.Join(Environment.NewLine, uniqueFound.ToArray()));
            TranslationSaveCapture("Translation_German.txt");
        }


        /// <summary>
        /// <para xml:lang="de-DE">Startsettings für den .de-1965-Buchfahrplan erstellen *nicht zur Übersetzung freigegeben*</para>
        /// <para>Create start configuration for internal row view in DE1965-format (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        /// <param name="showStyleInformation">
        /// <para xml:lang="de-DE">Style-Informationen anzeigen?</para>
        /// <para>Show devel information?</para>
        /// </param>
        public static LineStringConversionSettings CreateDefaultDE1965Config(bool showStyleInformation)
        {
            LineStringConversionSettings l = new LineStringConversionSettings()
            {
                ShowHours = false,
                ShowFirstHours = true,
                ShowSeconds = false,
                ShowStyleInformation = showStyleInformation,
                ShowSFSSpeed = false,
                ShowTrainexeedingSpeed = false,
                Show123Highleiting = false,
                ShowSaegezaehne = true,
                ShowSaegezahnEnde = false,
                ShowLinePadding = true,
                ShowLineErasure = true,
                ShowNameRechts = true,
                ShowTunnel = false,
                ShowVsig1 = true,
                ShowTimeFraction = false,
                ShowSecondAuto = true,
                ShowStopTimeHeighleit = false,
                ShowBfHeighleit = false,
                ShowSpeedHeighleit = false,
                Use3b = false,
                Use2ForSpeed = true,
                UseDotStyleFor3 = true,
                Use6 = false,
                UseGgl = false,
                UseGglGwb = false,
                UseGglMultiline = false,
                UseDebugGgl = false,
                UseBremsartRP = false,
                UseBremsartMg = false,
                UseLaengeOfZugOnly = true,
                Use1ab2abAlways = false,
                RelocateRechts = true,
                RelocateMultiliners = true,
                ResolveSignalPos = false,
                ResolveEndAWB = false,
                ResolveLZB = true,
                ResolveETCS = true,
                ResolveZS = false,
                ResolvePfeilsymbole = false,
                ResolveRichtungswechsel = true,
                ResolveNe24 = false,
                ResolveEl1v3 = false,
                ResolveEl14 = false,
                ResolveEl25 = false,
                ResolveLZBEnde = true,
                ResolveGNTLong = false,
                ResolveGNTAlways = false,
                ResolveOberstrom = false
            };
            return l;
        }
        
        /// <summary>
        /// <para xml:lang="de-DE">den ganzen Buchfahrplan als .de-1965-String umwandeln *nicht zur Übersetzung freigegeben*</para>
        /// <para>Convert whole row into string in DE1965-format (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        /// <param name="showStyleInformation">
        /// <para xml:lang="de-DE">Style-Informationen anzeigen?</para>
        /// <para>Show devel information?</para>
        /// </param>
        public string ToFullContentDE1965String(bool showStyleInformation)
        {
            return ToDE1965String(showStyleInformation) + Environment.NewLine + EntrysToString(CreateDefaultDE1965Config(showStyleInformation));
        }
        /// <summary>
        /// <para xml:lang="de-DE">Startsettings für den .de-1979-Buchfahrplan erstellen *nicht zur Übersetzung freigegeben*</para>
        /// <para>Create start configuration for internal row view in DE1979-format (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        /// <param name="showStyleInformation">
        /// <para xml:lang="de-DE">Style-Informationen anzeigen?</para>
        /// <para>Show devel information?</para>
        /// </param>
        public static LineStringConversionSettings CreateDefaultDE1979Config(bool showStyleInformation)
        {
            LineStringConversionSettings l = new LineStringConversionSettings()
            {
                ShowHours = true,
                ShowFirstHours = true,
                ShowSeconds = false,
                ShowStyleInformation = showStyleInformation,
                ShowSFSSpeed = false,
                ShowTrainexeedingSpeed = false,
                Show123Highleiting = false,
                ShowSaegezaehne = true,
                ShowSaegezahnEnde = false,
                ShowLinePadding = true,
                ShowLineErasure = true,
                ShowNameRechts = true,
                ShowTunnel = true,
                ShowVsig1 = false,
                ShowTimeFraction = false,
                ShowSecondAuto = true,
                ShowStopTimeHeighleit = false,
                ShowBfHeighleit = false,
                ShowSpeedHeighleit = false,
                Use3b = true,
                Use2ForSpeed = true,
                UseDotStyleFor3 = false,
                Use6 = false,
                UseGgl = false,
                UseGglGwb = true,
                UseGglMultiline = false,
                UseDebugGgl = false,
                UseBremsartRP = false,
                UseBremsartMg = false,
                UseLaengeOfZugOnly = true,
                Use1ab2abAlways = false,
                RelocateRechts = true,
                RelocateMultiliners = true,
                ResolveSignalPos = false,
                ResolveEndAWB = false,
                ResolveLZB = true,
                ResolveETCS = true,
                ResolveZS = false,
                ResolvePfeilsymbole = false,
                ResolveRichtungswechsel = true,
                ResolveNe24 = false,
                ResolveEl1v3 = false,
                ResolveEl14 = false,
                ResolveEl25 = false,
                ResolveLZBEnde = true,
                ResolveGNTLong = false,
                ResolveGNTAlways = false,
                ResolveOberstrom = false
            };
            return l;
        }
        /// <summary>
        /// <para xml:lang="de-DE">den ganzen Buchfahrplan als .de-1979-String umwandeln *nicht zur Übersetzung freigegeben*</para>
        /// <para>Convert whole row into string in DE1979-format (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        /// <param name="showStyleInformation">
        /// <para xml:lang="de-DE">Style-Informationen anzeigen?</para>
        /// <para>Show devel information?</para>
        /// </param>
        public string ToFullContentDE1979String(bool showStyleInformation)
        {
            return ToDE1979String(showStyleInformation, false, false) + Environment.NewLine + EntrysToString(CreateDefaultDE1979Config(showStyleInformation));
        }
        /// <summary>
        /// <para xml:lang="de-DE">Startsettings für den .de-2006-Buchfahrplan erstellen *nicht zur Übersetzung freigegeben*</para>
        /// <para>Create start configuration for internal row view in DE2006-format (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        /// <param name="showStyleInformation">
        /// <para xml:lang="de-DE">Style-Informationen anzeigen?</para>
        /// <para>Show devel information?</para>
        /// </param>
        public static LineStringConversionSettings CreateDefaultDE2006Config(bool showStyleInformation)
        {
            LineStringConversionSettings l = new LineStringConversionSettings()
            {
                ShowHours = true,
                ShowFirstHours = true,
                ShowSeconds = false,
                ShowStyleInformation = showStyleInformation,
                ShowSFSSpeed = false,
                ShowTrainexeedingSpeed = false,
                Show123Highleiting = false,
                ShowSaegezaehne = true,
                ShowSaegezahnEnde = true,
                ShowLinePadding = true,
                ShowLineErasure = true,
                ShowNameRechts = true,
                ShowTunnel = true,
                ShowVsig1 = true,
                ShowTimeFraction = true,
                ShowSecondAuto = true,
                ShowStopTimeHeighleit = false,
                ShowBfHeighleit = false,
                ShowSpeedHeighleit = false,
                Use3b = true,
                Use2ForSpeed = true,
                UseDotStyleFor3 = false,
                Use6 = false,
                UseGgl = true,
                UseGglGwb = true,
                UseGglMultiline = true,
                UseDebugGgl = false,
                UseBremsartRP = true,
                UseBremsartMg = false,
                UseLaengeOfZugOnly = false,
                Use1ab2abAlways = false,
                RelocateRechts = false,
                RelocateMultiliners = true,
                ResolveSignalPos = true,
                ResolveEndAWB = true,
                ResolveLZB = true,
                ResolveETCS = true,
                ResolveZS = true,
                ResolvePfeilsymbole = true,
                ResolveRichtungswechsel = true,
                ResolveNe24 = true,
                ResolveEl1v3 = false,
                ResolveEl14 = true,
                ResolveEl25 = false,
                ResolveLZBEnde = false,
                ResolveGNTLong = true,
                ResolveGNTAlways = true,
                ResolveOberstrom = true
            };
            return l;
        }

        /// <summary>
        /// <para xml:lang="de-DE">den ganzen Buchfahrplan als .debug-String umwandeln *nicht zur Übersetzung freigegeben*</para>
        /// <para>Convert whole row into string in debug format (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        /// <param name="showStyleInformation">
        /// <para xml:lang="de-DE">Style-Informationen anzeigen?</para>
        /// <para>Show devel information?</para>
        /// </param>
        public string ToFullContentDebugString(bool showStyleInformation)
        {
            return ToDebugString(showStyleInformation, false, false, false) + Environment.NewLine + EntrysToString(CreateDefaultDebugConfig(showStyleInformation));
        }
        /// <summary>
        /// <para xml:lang="de-DE">den ganzen Buchfahrplan als .de-2006-String umwandeln *nicht zur Übersetzung freigegeben*</para>
        /// <para>Convert whole row into string in DE2006-format (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        /// <param name="showStyleInformation">
        /// <para xml:lang="de-DE">Style-Informationen anzeigen?</para>
        /// <para>Show devel information?</para>
        /// </param>
        public string ToFullContentDE2006String(bool showStyleInformation)
        {
            return ToDE2006String(showStyleInformation, true, false, false) + Environment.NewLine + EntrysToString(CreateDefaultDE2006Config(showStyleInformation));
        }
        /// <summary>
        /// <para xml:lang="de-DE">Startsettings für den .at-Buchfahrplan erstellen *nicht zur Übersetzung freigegeben*</para>
        /// <para>Create start configuration for .at row view (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        /// <param name="showStyleInformation">
        /// <para xml:lang="de-DE">Style-Informationen anzeigen?</para>
        /// <para>Show devel information?</para>
        /// </param>
        public static LineStringConversionSettings CreateDefaultATConfig(bool showStyleInformation)
        {
            LineStringConversionSettings l = new LineStringConversionSettings()
            {
                ShowHours = true,
                ShowFirstHours = true,
                ShowSeconds = false,
                ShowStyleInformation = showStyleInformation,
                ShowSFSSpeed = false,
                ShowTrainexeedingSpeed = false,
                Show123Highleiting = true,
                ShowSaegezaehne = false,
                ShowSaegezahnEnde = false,
                ShowLinePadding = true,
                ShowLineErasure = true,
                ShowNameRechts = true,
                ShowTunnel = true,
                ShowVsig1 = true,
                ShowTimeFraction = true,
                ShowSecondAuto = true,
                ShowStopTimeHeighleit = true,
                ShowBfHeighleit = true,
                ShowSpeedHeighleit = true,
                Use3b = false,
                Use2ForSpeed = false,
                UseDotStyleFor3 = false,
                Use6 = true,
                UseGgl = false,
                UseGglGwb = false,
                UseGglMultiline = false,
                UseDebugGgl = false,
                UseBremsartRP = false,
                UseBremsartMg = false,
                UseLaengeOfZugOnly = false,
                Use1ab2abAlways = false,
                RelocateRechts = false,
                RelocateMultiliners = true,
                ResolveSignalPos = false,
                ResolveEndAWB = false,
                ResolveLZB = true,
                ResolveETCS = true,
                ResolveZS = true,
                ResolvePfeilsymbole = false,
                ResolveRichtungswechsel = false,
                ResolveNe24 = false,
                ResolveEl1v3 = false,
                ResolveEl14 = true,
                ResolveEl25 = false,
                ResolveLZBEnde = true,
                ResolveGNTLong = false,
                ResolveGNTAlways = false,
                ResolveOberstrom = false
            };
            return l;
        }
        /// <summary>
        /// <para xml:lang="de-DE">Startsettings für den .debug-Buchfahrplan erstellen *nicht zur Übersetzung freigegeben*</para>
        /// <para>Create start configuration for .debug row view (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        /// <param name="showStyleInformation">
        /// <para xml:lang="de-DE">Style-Informationen anzeigen?</para>
        /// <para>Show devel information?</para>
        /// </param>
        public static LineStringConversionSettings CreateDefaultDebugConfig(bool showStyleInformation)
        {
            LineStringConversionSettings l = new LineStringConversionSettings()
            {
                ShowHours = true,
                ShowFirstHours = true,
                ShowSeconds = false,
                ShowStyleInformation = showStyleInformation,
                ShowSFSSpeed = true,
                ShowTrainexeedingSpeed = false,
                Show123Highleiting = false,
                ShowSaegezaehne = true,
                ShowSaegezahnEnde = false,
                ShowLinePadding = false,
                ShowLineErasure = false,
                ShowNameRechts = true,
                ShowTunnel = true,
                ShowVsig1 = true,
                ShowTimeFraction = false,
                ShowSecondAuto = true,
                ShowStopTimeHeighleit = false,
                ShowBfHeighleit = false,
                ShowSpeedHeighleit = false,
                Use3b = true,
                Use2ForSpeed = true,
                UseDotStyleFor3 = false,
                Use6 = false,
                UseGgl = true,
                UseGglGwb = true,
                UseGglMultiline = false,
                UseDebugGgl = true,
                UseBremsartRP = false,
                UseBremsartMg = false,
                UseLaengeOfZugOnly = false,
                Use1ab2abAlways = false,
                RelocateRechts = false,
                RelocateMultiliners = true,
                ResolveSignalPos = true,
                ResolveEndAWB = true,
                ResolveLZB = true,
                ResolveETCS = true,
                ResolveZS = true,
                ResolvePfeilsymbole = true,
                ResolveRichtungswechsel = true,
                ResolveNe24 = true,
                ResolveEl1v3 = true,
                ResolveEl14 = true,
                ResolveEl25 = true,
                ResolveLZBEnde = true,
                ResolveGNTLong = true,
                ResolveGNTAlways = true,
                ResolveOberstrom = true
            };
            return l;
        }
        /// <summary>
        /// <para xml:lang="de-DE">den ganzen Buchfahrplan als .at-String umwandeln *nicht zur Übersetzung freigegeben*</para>
        /// <para>Convert whole row into string in AT-format (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        /// <param name="left">
        /// <para xml:lang="de-DE">eingehender Zug (von der anderen Seite angefahren unter normalen Umständen)</para>
        /// <para>Incomming train (Road at the other side by normal circumstance)</para>
        /// </param>
        /// <param name="right">
        /// <para xml:lang="de-DE">ausgehender Zug (zum Bahnhof fahrender Zug unter normalen Umständen)</para>
        /// <para>Outgoign train (Train to the railway station by normal circumstance)</para>
        /// </param>
        /// <param name="centerOrNull">
        /// <para xml:lang="de-DE">Falls nicht null, so wird dessen Zugkopf auch angegeben, wenn ein Zug Fahrplanwechsel hat oder in der Mitte endet oder zusteigt, kommt dann kein ausgehender Zug in frage. Ansonsten der gleiche Zug wie left</para>
        /// <para>If not equal to null, so will it's header be shown if the train has timetable change or end in center or increase, not outgoing trains are in question. Else is the same train like left.</para>
        /// </param>
        /// <param name="showStyleInformation">
        /// <para xml:lang="de-DE">Style-Informationen anzeigen?</para>
        /// <para>Show devel information?</para>
        /// </param>
        public static string ToFullContentATString(Buchfahrplan left, Buchfahrplan right, Buchfahrplan centerOrNull, bool showStyleInformation)
        {
            LineStringConversionSettings l = CreateDefaultATConfig(showStyleInformation);

            var bAuto = centerOrNull;
            if (bAuto == null)
                bAuto = left;
            if (bAuto == null)
                bAuto = right;

            l = bAuto.ApplyAuto(l);
            string s = ToATString(showStyleInformation, false, false, left, right, centerOrNull, l.Use1ab2abAlways);
            return s + Environment.NewLine + EntrysToString(l, left, right, centerOrNull, true);
        }
        /// <summary>
        /// <para xml:lang="de-DE">den ganzen Buchfahrplan als .de-2006-String sehr eingeschränkt umwandeln *nicht zur Übersetzung freigegeben*</para>
        /// <para>Convert whole row into string in limitating mode (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        /// <param name="settings">
        /// <para xml:lang="de-DE">Konvertierungseinstellungen</para>
        /// <para>Conversion settings</para>
        /// </param>
        public string EntrysToString(LineStringConversionSettings settings)
        {
            return EntrysToString(settings, null, this, null, false);
        }

        private static void CreateTableHeaders(List<string> lines, LineStringConversionSettings settings, bool useTwoBfpl, bool gnt)
        {
            string colSetup1 = settings.UseDotStyleFor3 ? "abcdefghijklmnop\t" : "\t";
            string colSetup2 = settings.Use3b ? "150,0\t" : "";
            string colSetup3 = settings.Use6 ? "00:00\tabc\t00:00\t" : "+00:00\t+00:00\t";
            string colSetup4 = useTwoBfpl ? colSetup3 : "";
            string header = colSetup4 + (gnt ? "150,0\t(160)\t150,0\t(160)\t" : "150,0\t(160)\t") + colSetup1 + colSetup2 + colSetup3;
            string histyle = "";
            if (settings.ShowStyleInformation)
            {
                List<string> headerStyle1 = new List<string>();
                if (useTwoBfpl)
                {
                    headerStyle1.Add(" ");
                    headerStyle1.Add(" ");
                    if (settings.Use6)
                        headerStyle1.Add(" ");
                }
                headerStyle1.Add(settings.Show123Highleiting ? "colored" : " ");
                headerStyle1.Add(settings.Show123Highleiting ? "colored" : " ");
                if (gnt)
                {
                    headerStyle1.Add(settings.Show123Highleiting ? "colored" : " ");
                    headerStyle1.Add(settings.Show123Highleiting ? "colored" : " ");
                }
                headerStyle1.Add(settings.Show123Highleiting ? "colored" : " ");
                if (settings.Use3b)
                    headerStyle1.Add(settings.Show123Highleiting ? "colored" : " ");
                headerStyle1.Add(" ");
                headerStyle1.Add(" ");
                if (settings.Use6)
                    headerStyle1.Add(" ");

                List<string> headerStyle2 = new List<string>();
                if (settings.Use6)
                    headerStyle2.Insert(0, "|");
                headerStyle2.Insert(0, "|");
                headerStyle2.Insert(0, "|");
                headerStyle2.Insert(0, (settings.Use3b || settings.Show123Highleiting) ? "!" : "|");
                if (settings.Use3b)
                    headerStyle2.Insert(0, "|");
                headerStyle2.Insert(0, settings.Use3b ? "!" : "|");
                headerStyle2.Insert(0, "|");
                if (gnt)
                {
                    headerStyle2.Insert(0, "|");
                    headerStyle2.Insert(0, "|");
                }
                headerStyle2.Insert(0, settings.Show123Highleiting ? "!" : "|");
                if (useTwoBfpl)
                {
                    if (settings.Use6)
                        headerStyle2.Insert(0, "|");
                    headerStyle2.Insert(0, "|");
                    headerStyle2.Insert(0, "|");

                }

                for (int j = 0; j < headerStyle2.Count; j++)
                {
                    headerStyle1.Insert(j * 2, headerStyle2[j]);
                }
                string joined = string.Join("", headerStyle1.ToArray());
                if(histyle.Length == 0)
                    histyle = joined;
                else if(histyle[histyle.Length-1] == '.')
                    histyle = histyle.Remove(histyle.Length-1) + joined;
                else if(joined[0] == '.')
                    histyle += joined.Remove(0,1);
                else if (histyle[histyle.Length - 1] == '|')
                    histyle = histyle.Remove(histyle.Length - 1) + joined;
                else
                    histyle += joined.Remove(0, 1);
                lines.Add(header + "invisible,width-calculaion-helper-line,multipage-repeat" + histyle);
            }

            string colSetup5 = settings.Use3b ? "3a\t3b\t" : "3\t";
            string colSetup6 = settings.Use6 ? "\t6" : "";

            string colSetup7 = useTwoBfpl ? "4\t5" + colSetup6 + "\t" : "";
            if (!settings.ShowStyleInformation)
            { }
            else if(!settings.Use3b && settings.Show123Highleiting)
                histyle = "\tsmall-above,big-below,c,multipage-repeat" + histyle;
            else if (!settings.Use3b)
                histyle = "\tsmall-above,small-below,c,multipage-repeat" + histyle;
            else
                histyle = "\tbig-above,big-below,c,multipage-repeat" + histyle;
            lines.Add(colSetup7 + (gnt ? "1a\t2a\t1b\t2b\t" : "1\t2\t") + colSetup5 + "4\t5" + colSetup6 + histyle);
        }

        /// <summary>
        /// <para xml:lang="de-DE">den ganzen Buchfahrplan als .de-2006-String sehr eingeschränkt umwandeln *nicht zur Übersetzung freigegeben*</para>
        /// <para>Convert whole row into string in limitating mode (DO NOT USE FOR 3RD PARTY)</para>
        /// </summary>
        /// <param name="settings">
        /// <para xml:lang="de-DE">Konvertierungseinstellungen</para>
        /// <para>Conversion settings</para>
        /// </param>
        /// <param name="left">
        /// <para xml:lang="de-DE">eingehender Zug (von der anderen Seite angefahren unter normalen Umständen)</para>
        /// <para>Incomming train (Road at the other side by normal circumstance)</para>
        /// </param>
        /// <param name="right">
        /// <para xml:lang="de-DE">ausgehender Zug (zum Bahnhof fahrender Zug unter normalen Umständen)</para>
        /// <para>Outgoign train (Train to the railway station by normal circumstance)</para>
        /// </param>
        /// <param name="centerOrNull">
        /// <para xml:lang="de-DE">Falls nicht null, so wird dessen Zugkopf auch angegeben, wenn ein Zug Fahrplanwechsel hat oder in der Mitte endet oder zusteigt, kommt dann kein ausgehender Zug in frage. Ansonsten der gleiche Zug wie left</para>
        /// <para>If not equal to null, so will it's header be shown if the train has timetable change or end in center or increase, not outgoing trains are in question. Else is the same train like left.</para>
        /// </param>
        /// <param name="useTwoBfpl">
        /// <para xml:lang="de-DE">Zeitspalten beider Züge links und rechts ausgeben</para>
        /// <para>Show the time columns of both trains left and right</para>
        /// </param>
        public static string EntrysToString(LineStringConversionSettings settings, Buchfahrplan left, Buchfahrplan right, Buchfahrplan centerOrNull, bool useTwoBfpl)
        {
            Buchfahrplan d = centerOrNull;
            if (d == null)
                d = left;
            if (d == null)
                d = right;
            settings = d.ApplyAuto(settings);

            List<string> lines = new List<string>();
        
            FplZeile lastZ1 = null;
            FplZeile lastZ2 = null;
            // Start with the SFS cap of 44.444447 m/s, which is 160 km/h, then also cap at the
            // train's spMax unless those columns are shown.
            float unitmax = float.MaxValue;
            if (!settings.ShowSFSSpeed)
                unitmax = Math.Min(unitmax, 44.444447f);
            if (!settings.ShowTrainexeedingSpeed)
                unitmax = Math.Min(unitmax, d.spMax);
            CreateTableHeaders(lines, settings, useTwoBfpl, settings.Use1ab2abAlways);
            Dictionary<FplZeile, object> gwbEintreaege = null;
            // Gwb rows are looked for once on the raw rows and again on the cleaned rows below,
            // passing the first result so that merged rows keep their flag.
            if (settings.UseGglGwb && d.Zeilen != null)
                gwbEintreaege = SearchGwbZeilen(d.Zeilen, null, null);
            Func<FplZeile, bool> useGglFilter = delegate (FplZeile z1)
            {
                // gwbEintreaege is null when UseGglGwb is off. The short-circuit on
                // settings.UseGglGwb keeps ContainsKey from being reached then.
                return settings.UseGgl || (settings.UseGglGwb && z1 != null && gwbEintreaege.ContainsKey(z1));
            };
            Dictionary<FplZeile, FplZeile> zugehoerigesGgl;
            List<FplZeile> allEntrysRGMerged;
            d.CleanupRglGgl(out zugehoerigesGgl, out allEntrysRGMerged);
            Dictionary<FplZeile, FplZeile> zugehoerigesGgl1;
            List<FplZeile> allEntrysRGMerged1;
            if (left != null)
                left.CleanupRglGgl(out zugehoerigesGgl1, out allEntrysRGMerged1);
            else
            {
                zugehoerigesGgl1 = new Dictionary<FplZeile, FplZeile>();
                allEntrysRGMerged1 = new List<FplZeile>();
            }
            Dictionary<FplZeile, FplZeile> zugehoerigesGgl2;
            List<FplZeile> allEntrysRGMerged2;
            if (right != null)
                right.CleanupRglGgl(out zugehoerigesGgl2, out allEntrysRGMerged2);
            else
            {
                zugehoerigesGgl2 = new Dictionary<FplZeile, FplZeile>();
                allEntrysRGMerged2 = new List<FplZeile>();
            }
            List<FplZeile> allEntrysRGMerged1_2 = new List<FplZeile>();
            foreach (var z1 in allEntrysRGMerged)
            {
                // Counter-track rows (value 3) are dropped unless Ggl data is wanted for them.
                if (!useGglFilter(z1) && z1.FplRglGgl.HasValue && z1.FplRglGgl.Value == 3)
                    continue;
                allEntrysRGMerged1_2.Add(z1);
            }
            List<FplZeile> allEntrysRGMerged1_1 = new List<FplZeile>();
            foreach (var z1 in allEntrysRGMerged1)
            {
                if (!useGglFilter(z1) && z1.FplRglGgl.HasValue && z1.FplRglGgl.Value == 3)
                    continue;
                allEntrysRGMerged1_1.Add(z1);
            }
            List<FplZeile> allEntrysRGMerged1_3 = new List<FplZeile>();
            foreach (var z1 in allEntrysRGMerged2)
            {
                if (!useGglFilter(z1) && z1.FplRglGgl.HasValue && z1.FplRglGgl.Value == 3)
                    continue;
                allEntrysRGMerged1_3.Add(z1);
            }
            bool f1 = false;
            bool f2 = false;
            // The relocation table is built from the rows of d and then applied to the left and
            // right timetables too.
            Dictionary<FplZeile, FplZeile> relocateRechts = CreateRechtsRelocationTable(allEntrysRGMerged, settings);
            List<FplZeile> verticalSpacingCleanup = d.CleanupSpacing(zugehoerigesGgl, allEntrysRGMerged1_2, relocateRechts, settings, unitmax, useGglFilter, out f2);
            List<FplZeile> verticalSpacingCleanup1 = left != null ? left.CleanupSpacing(zugehoerigesGgl1, allEntrysRGMerged1_1, relocateRechts, settings, unitmax, useGglFilter, out f1) : new List<FplZeile>();
            // The out flag from the right timetable overwrites f1. Only f2 from d decides whether
            // the first line is skipped.
            List<FplZeile> verticalSpacingCleanup2 = right != null ? right.CleanupSpacing(zugehoerigesGgl2, allEntrysRGMerged1_3, relocateRechts, settings, unitmax, useGglFilter, out f1) : new List<FplZeile>();
            int saegenlinienBisher1 = -1;
            int saegenlinienBisher2 = -1;
            int saegenlinienBisher1_2 = -1;
            int saegenlinienBisher2_2 = -1;
            // CreateSaegeTable and CreateSpeedingTables pad the front of their tables, three and
            // four entries, so row i reads from index i + 3. This is why currentIndex + 3 is
            // passed below.
            int[] saegenlinienArray = CreateSaegeTable(verticalSpacingCleanup);
            List<float> speedingTableR;
            List<float> speedingTableG;
            List<float> speedingTableGNTD;
            List<float> speedingTableGNTG;
            CreateSpeedingTables(zugehoerigesGgl, verticalSpacingCleanup, out speedingTableR, out speedingTableG, unitmax, useGglFilter, settings.UseDebugGgl, false);
            CreateSpeedingTables(zugehoerigesGgl, verticalSpacingCleanup, out speedingTableGNTD, out speedingTableGNTG, unitmax, useGglFilter, settings.UseDebugGgl, true);
            if (settings.UseGglGwb && d.Zeilen != null)
                gwbEintreaege = SearchGwbZeilen(verticalSpacingCleanup, zugehoerigesGgl, gwbEintreaege);
            float[] speedingArrayR = speedingTableR.ToArray();
            float[] speedingArrayG = speedingTableG.ToArray();
            float[] speedingArrayGNTD = speedingTableGNTD.ToArray();
            float[] speedingArrayGNTG = speedingTableGNTG.ToArray();
            List<string> footnotes = new List<string>();
            // This is a struct copy, so clearing ShowNameRechts affects only settings1. settings1
            // is used for rows whose right-hand name was moved up.
            LineStringConversionSettings settings1 = settings;
            settings1.ShowNameRechts = false;
            int currentIndex = -1;
            foreach (var z1 in verticalSpacingCleanup)
            {
                currentIndex++;
                if (!useGglFilter(z1) && z1.FplRglGgl.HasValue && z1.FplRglGgl.Value == 3)
                    continue;
                FplZeile z1gwb = useGglFilter(z1) ? (zugehoerigesGgl.ContainsKey(z1) ? zugehoerigesGgl[z1] : null) : null;
                FplZeile z2gwb = useGglFilter(lastZ1) ? (lastZ1 != null && zugehoerigesGgl.ContainsKey(lastZ1) ? zugehoerigesGgl[lastZ1] : null) : null;
                FplZeile z3gwb = useGglFilter(lastZ2) ? (lastZ2 != null && zugehoerigesGgl.ContainsKey(lastZ2) ? zugehoerigesGgl[lastZ2] : null) : null;
                // The left and right timetables are matched to d by row index. A missing row
                // becomes an empty FplZeile, so its time cells render blank.
                FplZeile zr1 = verticalSpacingCleanup1.Count > currentIndex ? verticalSpacingCleanup1[currentIndex] : new FplZeile();
                FplZeile zr2 = verticalSpacingCleanup2.Count > currentIndex ? verticalSpacingCleanup2[currentIndex] : new FplZeile();
                FplZeile rechtsReloc = relocateRechts.ContainsKey(z1) ? relocateRechts[z1] : null;
                LineStringConversionSettings set = relocateRechts.ContainsValue(z1) ? settings1 : settings;
                if (useGglFilter(z1))
                    set.UseGgl = true;
                if (useTwoBfpl)
                {
                    string s1 = "";
                    string s2 = "";
                    zr1.TimePartToString(ref s1, ref s2, set, lastZ1, z1gwb, ref saegenlinienBisher1, ref saegenlinienBisher2, footnotes);
                    z1.NoTimePartToString(ref s1, ref s2, set, lastZ1, z2gwb, lastZ2, z3gwb, z1gwb, saegenlinienArray, speedingArrayR, speedingArrayG, speedingArrayGNTD, speedingArrayGNTG, currentIndex + 3, out f1, rechtsReloc, footnotes);
                    zr2.TimePartToString(ref s1, ref s2, set, lastZ1, z1gwb, ref saegenlinienBisher1_2, ref saegenlinienBisher2_2, footnotes);
                    // An invisible first line is suppressed once and then the flag is cleared.
                    if (f2)
                        f2 = false;
                    else if (!settings.ShowStyleInformation)
                        lines.Add(s1);
                    else
                        lines.Add(s1 + s2);
                }
                else if (f2)
                    f2 = false;
                else
                    lines.Add(z1.ToString(set, lastZ1, z2gwb, lastZ2, z3gwb, z1gwb, saegenlinienArray, speedingArrayR, speedingArrayG, speedingArrayGNTD, speedingArrayGNTG, currentIndex + 3, ref saegenlinienBisher1_2, ref saegenlinienBisher2_2, rechtsReloc, footnotes));
                lastZ2 = lastZ1;
                lastZ1 = z1;
            }
            if (footnotes.Count > 0)
                lines.Add("");
            int fNr = 0;
            foreach (string note in footnotes)
            {
                fNr++;
                // Footnote numbers are written with superscript digits. For example, 12 becomes
                // ¹².
                string text = fNr.ToString().Replace("0", "⁰")
                                                    .Replace("1", "¹")
                                                    .Replace("2", "²")
                                                    .Replace("3", "³")
                                                    .Replace("4", "⁴")
                                                    .Replace("5", "⁵")
                                                    .Replace("6", "⁶")
                                                    .Replace("7", "⁷")
                                                    .Replace("8", "⁸")
                                                    .Replace("9", "⁹");
                text += ") " + note;
                if (settings.ShowStyleInformation)
                    text += "\tfootnote-defines-" + fNr;
                lines.Add(text);
            }
            return string.Join(Environment.NewLine, lines.ToArray());
        }

        /// <summary>
        /// <para xml:lang="de-DE">zugehörige Ggl/R- und G-Zeilen zuordnen</para>
        /// <para>Remove unused unused Ggl/R- und G-Zeilen (NOT FULLY TRANSLATED)</para>
        /// </summary>
        /// <param name="zugehoerigesGgl">
        /// <para xml:lang="de-DE">Ausgabe aller zugehörigesGgl-Zuordnungen mit dem im entsprechenden G</para>
        /// <para>result for all zugehörigesGgl assignments in the corrensponding G</para>
        /// </param>
        /// <param name="allEntrysRGMerged">
        /// <para xml:lang="de-DE">Liste aller Zeilen nach der Bereinigung</para>
        /// <para>List for all rows after cleanup</para>
        /// </param>
        private void CleanupRglGgl(out Dictionary<FplZeile, FplZeile> zugehoerigesGgl, out List<FplZeile> allEntrysRGMerged)
        {
            zugehoerigesGgl = new Dictionary<FplZeile, FplZeile>();
            allEntrysRGMerged = new List<FplZeile>();
            if (Zeilen == null)
                return;
            List<FplZeile> tmpListOne = new List<FplZeile>();
            List<KeyValuePair<float, float>> tmpListOneKm = new List<KeyValuePair<float, float>>();
            List<FplZeile> tmpListSecond = new List<FplZeile>();
            List<KeyValuePair<float, float>> tmpListSecondKm = new List<KeyValuePair<float, float>>();
            foreach (var ent in Zeilen)
            {
                allEntrysRGMerged.Add(ent);
                // Values 2 and 3 are the regular-track and counter-track variants of one location.
                // The code pairs a 3 with the matching 2 at the same km, or with one having no km
                // when it is the first in its opposite queue.
                if (ent.FplRglGgl.HasValue && (ent.FplRglGgl.Value == 2 || ent.FplRglGgl.Value == 3))
                {
                    // Pending rows of each kind wait in their own queue. An entry looks for a
                    // partner in the opposite queue.
                    bool inverted = (ent.FplRglGgl.Value == 3);
                    List<FplZeile> targetNorm = inverted ? tmpListSecond : tmpListOne;
                    List<KeyValuePair<float, float>> targetKm = inverted ? tmpListSecondKm : tmpListOneKm;
                    List<FplZeile> targetNormDiff = inverted ? tmpListOne : tmpListSecond;
                    List<KeyValuePair<float, float>> targetKmDiff = inverted ? tmpListOneKm : tmpListSecondKm;
                    if (ent.Fplkm == null)
                    {
                        if (targetKmDiff.Count > 0 && float.IsNaN(targetKmDiff[0].Value))
                        {
                            // The counter-track row leaves the merged list and the map goes from
                            // the regular row to the counter-track row. Whichever one arrives
                            // second, the regular row is the key.
                            if (inverted)
                                allEntrysRGMerged.Remove(ent);
                            else
                                allEntrysRGMerged.Remove(targetNormDiff[0]);
                            if (inverted)
                                zugehoerigesGgl.Add(targetNormDiff[0], ent);
                            else
                                zugehoerigesGgl.Add(ent, targetNormDiff[0]);
                            targetNormDiff.RemoveAt(0);
                            targetKmDiff.RemoveAt(0);
                        }
                        else
                        {
                            targetNorm.Add(ent);
                            targetKm.Add(new KeyValuePair<float, float>(float.NaN, float.NaN));
                        }
                    }
                    else
                    {
                        // km values are rounded to 0.1 before comparing, so tiny differences still
                        // pair. A km jump pairs on both old and new km.
                        float fromKm = (float)Math.Round(ent.Fplkm.km, 1);
                        float toKm = fromKm;
                        if (ent.Fplkm.HasKmSprung)
                            toKm = (float)Math.Round(ent.Fplkm.FplkmNeu, 1);
                        KeyValuePair<float, float> edgeKm = new KeyValuePair<float, float>(fromKm, toKm);
                        int rememberFindX = targetKmDiff.IndexOf(edgeKm);
                        if (rememberFindX < 0)
                        {
                            // With no partner at this km, the opposite queue is cleared, because
                            // pairing must not reach back past an unmatched km.
                            targetNorm.Add(ent);
                            targetKm.Add(edgeKm);
                            targetNormDiff.Clear();
                            targetKmDiff.Clear();
                        }
                        else
                        {
                            int findX = rememberFindX;
                            // When several partners share the km, prefer one that has a vMax if
                            // this entry has one, and one that has a jump if this entry jumps. If
                            // none fits, use the first match.
                            while (findX >= 0 &&
                                (!(targetNormDiff[findX].FplvMax != null || ent.FplvMax == null) || 
                                (targetNormDiff[findX].Fplkm == null || targetNormDiff[findX].Fplkm.FplSprung == 0) && ent.Fplkm != null && ent.Fplkm.FplSprung != 0)
                                )
                                findX = targetKmDiff.IndexOf(edgeKm, findX + 1);
                            if (findX >= 0)
                                rememberFindX = findX;
                            if (inverted)
                                allEntrysRGMerged.Remove(ent);
                            else
                                allEntrysRGMerged.Remove(targetNormDiff[rememberFindX]);
                            if (inverted)
                                zugehoerigesGgl.Add(targetNormDiff[rememberFindX], ent);
                            else
                                zugehoerigesGgl.Add(ent, targetNormDiff[rememberFindX]);
                            // The matched partner and everything queued before it are discarded.
                            for (int i = 0; i <= rememberFindX; i++)
                            {
                                targetNormDiff.RemoveAt(0);
                                targetKmDiff.RemoveAt(0);
                            }
                            targetNorm.Clear();
                            targetKm.Clear();
                        }
                    }
                }
                else
                {
                    // Any row that is neither 2 nor 3 ends the run, so pairs never span ordinary
                    // rows.
                    tmpListOne.Clear();
                    tmpListSecond.Clear();
                    tmpListOneKm.Clear();
                    tmpListSecondKm.Clear();
                }
            }
        }

        private static Dictionary<FplZeile, object> SearchGwbZeilen(IEnumerable<FplZeile> allEntrys, Dictionary<FplZeile, FplZeile> optionalGgl, Dictionary<FplZeile, object> optinalPrevious)
        {
            List<FplZeile> eintraege = new List<FplZeile>();

            List<FplZeile> tmpEintraege = new List<FplZeile>();
            bool foundGwb = false;
            foreach (var z1 in allEntrys)
            {
                if (!z1.FplRglGgl.HasValue || z1.FplRglGgl.Value == 0)
                {
                    if (foundGwb)
                        eintraege.AddRange(tmpEintraege);
                    tmpEintraege.Clear();
                    foundGwb = false;
                }
                else
                {
                    tmpEintraege.Add(z1);
                    // A run of track-variant rows counts as Gwb once any counter-track row in it
                    // has signal type 7, or a row was flagged in the earlier pass. The whole run
                    // is then taken over.
                    if (!foundGwb && ((z1.FplSignaltyp != null && z1.FplRglGgl.HasValue && z1.FplRglGgl.Value == 3 && z1.FplSignaltyp.FplSignaltypNr == 7) || (optinalPrevious != null && optinalPrevious.ContainsKey(z1))))
                        foundGwb = true;

                    if (optionalGgl != null && optionalGgl.ContainsKey(z1))
                    {
                        FplZeile oggl = optionalGgl[z1];
                        tmpEintraege.Add(oggl);
                        if (!foundGwb && ((oggl.FplSignaltyp != null && oggl.FplRglGgl.HasValue && oggl.FplRglGgl.Value == 3 && oggl.FplSignaltyp.FplSignaltypNr == 7) || (optinalPrevious != null && optinalPrevious.ContainsKey(oggl))))
                            foundGwb = true;
                    }
                }
            }
            if (foundGwb)
                eintraege.AddRange(tmpEintraege);

            Dictionary<FplZeile, object> result = new Dictionary<FplZeile,object>();
            foreach (var z1 in eintraege)
            {
                result.Add(z1, null);
            }
            return result;
        }

        /// <summary>
        /// <para xml:lang="de-DE">Säge-Tabelle erstellen um später die Verbindungssäge (siehe a[#]) zu finden. 0 heißt, dass in der Zeile keine Säge eingefügt werden muss. Es werden immer 3 Nullen, für die Kopfzeilen eingefügt (NOT FULLY TRANSLATED)</para>
        /// <para>Create saw lines. 0 = nothing to add. Always filled for 3 fields with 0 for the header. </para>
        /// </summary>
        /// <param name="allEntrysRGMerged">
        /// <para xml:lang="de-DE">alle Zeilen</para>
        /// <para>List for all rows after cleanup</para>
        /// </param>
        private static int[] CreateSaegeTable(List<FplZeile> allEntrysRGMerged)
        {
            List<int> saegeTable = new List<int>();
            // Three zeros stand for the header lines, so row i is at index i + 3.
            saegeTable.Add(0);
            saegeTable.Add(0);
            saegeTable.Add(0);
            foreach (var z1 in allEntrysRGMerged)
                saegeTable.Add(z1.FplSaegelinien == null ? 0 : z1.FplSaegelinien.FplAnzahl);
            return saegeTable.ToArray();
        }

        /// <summary>
        /// <para xml:lang="de-DE">Vmax-Tabellen erstellen (NOT FULLY TRANSLATED)</para>
        /// <para>Create speeding tables</para>
        /// </summary>
        /// <param name="zugehoerigesGgl">
        /// <para xml:lang="de-DE">Ggl;R-und-G-Hashtable, die zugehörirgen Ggl- und R/G-Zeilen</para>
        /// <para>result for all zugehörigesGgl assignments in the corrensponding G</para>
        /// </param>
        /// <param name="allEntrysRGMerged">
        /// <para xml:lang="de-DE">alle Zeilen, um die Verbindungssäge (siehe a[#]) zu finden. 0 heißt, dass in der Zeile keine Säge eingefügt werden muss</para>
        /// <para>List for all rows after cleanup</para>
        /// </param>
        private static void CreateSpeedingTables(
            Dictionary<FplZeile, FplZeile> zugehoerigesGgl,
            List<FplZeile> allEntrysRGMerged,
            out List<float> speedingTableR,
            out List<float> speedingTableG,
            float speedLimit, Func<FplZeile, bool> useGglData, bool debug, bool gnt)
        {
            speedingTableR = new List<float>();
            speedingTableG = new List<float>();
            float lastSpeedingR = -1;
            float lastSpeedingG = -1;
            // Four leading -1 entries and three trailing copies let callers read two entries
            // before and after any row without bounds checks.
            speedingTableR.Add(lastSpeedingR);
            speedingTableG.Add(lastSpeedingG);
            speedingTableR.Add(lastSpeedingR);
            speedingTableG.Add(lastSpeedingG);
            speedingTableR.Add(lastSpeedingR);
            speedingTableG.Add(lastSpeedingG);
            speedingTableR.Add(lastSpeedingR);
            speedingTableG.Add(lastSpeedingG);
            FplZeile lastZ1 = null;
            FplZeile lastT1 = null;
            foreach (var z1 in allEntrysRGMerged)
            {
                FplZeile z1gwb = useGglData(z1) ? (zugehoerigesGgl.ContainsKey(z1) ? zugehoerigesGgl[z1] : null) : null;
                FplZeile z2gwb = useGglData(lastZ1) ? (lastZ1 != null && zugehoerigesGgl.ContainsKey(lastZ1) ? zugehoerigesGgl[lastZ1] : null) : null;
                FplZeile z3gwb = useGglData(lastT1) ? (lastT1 != null && zugehoerigesGgl.ContainsKey(lastT1) ? zugehoerigesGgl[lastT1] : null) : null;
                z1.ApplySpeedLimit(speedLimit, z1gwb, ref lastSpeedingR, ref lastSpeedingG, debug, gnt);
                // With no Ggl data near this row, G follows R. A -1 on either side takes the other
                // value.
                if (!useGglData(z1) && !useGglData(lastZ1) && !useGglData(lastT1))
                    lastSpeedingG = lastSpeedingR;
                if (lastSpeedingG == -1)
                    lastSpeedingG = lastSpeedingR;
                if (lastSpeedingR == -1)
                    lastSpeedingR = lastSpeedingG;
                lastT1 = lastZ1;
                lastZ1 = z1;
                speedingTableR.Add(lastSpeedingR);
                speedingTableG.Add(lastSpeedingG);
            }
            speedingTableR.Add(lastSpeedingR);
            speedingTableG.Add(lastSpeedingG);
            speedingTableR.Add(lastSpeedingR);
            speedingTableG.Add(lastSpeedingG);
            speedingTableR.Add(lastSpeedingR);
            speedingTableG.Add(lastSpeedingG);
        }

        private static Dictionary<FplZeile, FplZeile> CreateRechtsRelocationTable(List<FplZeile> allEntrysRGMerged, LineStringConversionSettings settings)
        {
            Dictionary<FplZeile, FplZeile> rechtsRelocation = new Dictionary<FplZeile, FplZeile>();
            if (!settings.RelocateRechts)
                return rechtsRelocation;
            FplZeile lastSeam1 = null;
            FplZeile lastRechts1 = null;
            foreach (var z1 in allEntrysRGMerged)
            {
                bool gwbFound = z1.FplRglGgl.HasValue && z1.FplRglGgl.Value == 3;
                if (gwbFound)
                    continue;
                int signalArt = z1.FplSignaltyp == null ? 0 : z1.FplSignaltyp.FplSignaltypNr;
                // Signal types 7 and 9 and icon 17 break a pending pairing, so a name is never
                // moved across them.
                if (signalArt == 7)
                {
                    lastSeam1 = null;
                    lastRechts1 = null;
                }
                if (z1.FplNameRechts != null)
                {
                    lastRechts1 = z1;
                }
                if (z1.FplName != null)
                {
                    lastSeam1 = z1;
                }
                if (z1.ContainsIcon(17))
                {
                    lastSeam1 = null;
                    lastRechts1 = null;
                }
                // A row that carries both names is not relocated to itself.
                if (lastSeam1 == lastRechts1)
                {
                    lastSeam1 = null;
                    lastRechts1 = null;
                }
                if (lastSeam1 != null && lastRechts1 != null)
                {
                    rechtsRelocation.Add(lastSeam1, lastRechts1);
                    lastSeam1 = null;
                    lastRechts1 = null;
                }
                if (signalArt == 9)
                {
                    lastSeam1 = null;
                    lastRechts1 = null;
                }
            }
            return rechtsRelocation;
        }
        private List<FplZeile> CleanupSpacing(Dictionary<FplZeile, FplZeile> zugehoerigesGgl, List<FplZeile> allEntrysRGMerged, Dictionary<FplZeile, FplZeile> relocateRechts, LineStringConversionSettings settings, float speedLimit, Func<FplZeile, bool> useGglData, out bool firstLineInvisible)
        {
            List<FplZeile> verticalSpacingCleanup = new List<FplZeile>(allEntrysRGMerged);
            List<float> speedingTableR = new List<float>();
            List<float> speedingTableG = new List<float>();
            List<float> speedingTableGNTD = new List<float>();
            List<float> speedingTableGNTG = new List<float>();
            LineStringConversionSettings settings1 = settings;
            settings1.ShowNameRechts = false;
            firstLineInvisible = false;
            CreateSpeedingTables(zugehoerigesGgl, allEntrysRGMerged, out speedingTableR, out speedingTableG, speedLimit, useGglData, settings.UseDebugGgl, false);
            CreateSpeedingTables(zugehoerigesGgl, allEntrysRGMerged, out speedingTableGNTD, out speedingTableGNTG, speedLimit, useGglData, settings.UseDebugGgl, true);
            if (settings.ShowLineErasure)
            {
                for (int i = 0; i < verticalSpacingCleanup.Count; i++)
                {
                    FplZeile z1 = i - 1 < 0 ? null : verticalSpacingCleanup[i - 1];
                    FplZeile z2 = i - 2 < 0 ? z1 : verticalSpacingCleanup[i - 2];
                    FplZeile z3 = verticalSpacingCleanup[i];
                    FplZeile z4 = i + 1 >= verticalSpacingCleanup.Count ? null : verticalSpacingCleanup[i + 1];
                    LineStringConversionSettings set = relocateRechts.ContainsValue(z3) ? settings1 : settings;
                    if (CanErase(set, z1, z2, z3, z4, zugehoerigesGgl, speedingTableR.ToArray(), speedingTableG.ToArray(), speedingTableGNTD.ToArray(), speedingTableGNTG.ToArray(), i + 3, useGglData))
                    {
                        // Each speed table holds four leading entries before row 0, so row i sits
                        // at i + 4. Removing it keeps the table aligned with the shortened row
                        // list.
                        speedingTableR.RemoveAt(i + 4);
                        speedingTableG.RemoveAt(i + 4);
                        speedingTableGNTD.RemoveAt(i + 4);
                        speedingTableGNTG.RemoveAt(i + 4);
                        verticalSpacingCleanup.RemoveAt(i);
                        // This step re-examines the row that has just moved into index i. Without
                        // it, two erasable rows in a row would leave the second one standing.
                        i--;
                    }
                }
                if (verticalSpacingCleanup.Count > 0)
                {
                    FplZeile.EntryvMax bak = verticalSpacingCleanup[0].FplvMax;
                    // The first row's vMax is nulled while it is tested and then restored. This
                    // lets it be judged as if it had no speed change of its own.
                    verticalSpacingCleanup[0].FplvMax = null; 
                    // This is a seven-entry window around the first row. Index 3 is the row itself
                    // and index 4 is the next row, falling back to row 0 when only one row exists.
                    float[] speedingArrayR = new float[] { speedingTableR[4], speedingTableR[4], speedingTableR[4], 1 < verticalSpacingCleanup.Count ? speedingTableR[5] : speedingTableR[4], 1 < verticalSpacingCleanup.Count ? speedingTableR[5] : speedingTableR[4], 1 < verticalSpacingCleanup.Count ? speedingTableR[5] : speedingTableR[4], 1 < verticalSpacingCleanup.Count ? speedingTableR[5] : speedingTableR[4] };
                    float[] speedingArrayG = new float[] { speedingTableG[4], speedingTableG[4], speedingTableG[4], 1 < verticalSpacingCleanup.Count ? speedingTableG[5] : speedingTableG[4], 1 < verticalSpacingCleanup.Count ? speedingTableG[5] : speedingTableG[4], 1 < verticalSpacingCleanup.Count ? speedingTableG[5] : speedingTableG[4], 1 < verticalSpacingCleanup.Count ? speedingTableG[5] : speedingTableG[4] };
                    float[] speedingArrayGNTD = new float[] { speedingTableGNTD[4], speedingTableGNTD[4], speedingTableGNTD[4], 1 < verticalSpacingCleanup.Count ? speedingTableGNTD[5] : speedingTableGNTD[4], 1 < verticalSpacingCleanup.Count ? speedingTableGNTD[5] : speedingTableGNTD[4], 1 < verticalSpacingCleanup.Count ? speedingTableGNTD[5] : speedingTableGNTD[4], 1 < verticalSpacingCleanup.Count ? speedingTableGNTD[5] : speedingTableGNTD[4] };
                    float[] speedingArrayGNTG = new float[] { speedingTableGNTG[4], speedingTableGNTG[4], speedingTableGNTG[4], 1 < verticalSpacingCleanup.Count ? speedingTableGNTG[5] : speedingTableGNTG[4], 1 < verticalSpacingCleanup.Count ? speedingTableGNTG[5] : speedingTableGNTG[4], 1 < verticalSpacingCleanup.Count ? speedingTableGNTG[5] : speedingTableGNTG[4], 1 < verticalSpacingCleanup.Count ? speedingTableGNTG[5] : speedingTableGNTG[4] };
                    LineStringConversionSettings set = relocateRechts.ContainsValue(verticalSpacingCleanup[0]) ? settings1 : settings;
                    if (CanErase(set, null, null, verticalSpacingCleanup[0], verticalSpacingCleanup.Count > 1 ? verticalSpacingCleanup[1] : null, zugehoerigesGgl, speedingArrayR, speedingArrayG, speedingArrayGNTD, speedingArrayGNTG, 3, useGglData))
                        firstLineInvisible = true;
                    verticalSpacingCleanup[0].FplvMax = bak;
                }
            }
            List<float> speedingTableRTest = new List<float>();
            List<float> speedingTableGTest = new List<float>();
            List<float> speedingTableGNTDTest = new List<float>();
            List<float> speedingTableGNTGTest = new List<float>();
            CreateSpeedingTables(zugehoerigesGgl, verticalSpacingCleanup, out speedingTableRTest, out speedingTableGTest, speedLimit, useGglData, settings.UseDebugGgl, false);
            CreateSpeedingTables(zugehoerigesGgl, verticalSpacingCleanup, out speedingTableGNTDTest, out speedingTableGNTGTest, speedLimit, useGglData, settings.UseDebugGgl, true);
            // The tables rebuilt from the rows left after erasure must match the ones trimmed in
            // step with each erasure. A count mismatch throws "c", so every removed row must drop
            // exactly one speed entry.
            if (speedingTableRTest.Count != speedingTableR.Count)
                throw new Exception("c");
            for (int i = 0; i < speedingTableRTest.Count; i++)
            {
                // When the first line is invisible, the negative leading entries may differ from
                // the rebuilt table and are not compared.
                if (firstLineInvisible && speedingTableR[i] < 0)
                    continue;
                // A difference above 1 means erasure changed the speed a row shows. Smaller float
                // drift is tolerated.
                if (Math.Abs(speedingTableR[i] - speedingTableRTest[i]) > 1)
                {
                    string s1 = "";
                    string s2 = "";
                    for (int j = 0; j < speedingTableRTest.Count; j++)
                    {
                        s1 += " " + speedingTableR[j].ToString("0");
                        s2 += " " + speedingTableRTest[j].ToString("0");
                    }
                    List<float> speedingTableRTest2 = new List<float>();
                    List<float> speedingTableGTest2 = new List<float>();
                    CreateSpeedingTables(zugehoerigesGgl, allEntrysRGMerged, out speedingTableRTest2, out speedingTableGTest2, speedLimit, useGglData, settings.UseDebugGgl, false);
                    string s3 = "";
                    for (int j = 0; j < speedingTableRTest.Count; j++)
                    {
                        s3 += " " + speedingTableRTest2[j].ToString("0");
                    }

                    // This reads i - 1 and i + 1, so it relies on a mismatch never falling on the
                    // first or last table entry.
                    throw new Exception(string.Format("Interne Vmax-Inkonstenz a{0}{10} =>{1}>{2}>{5} != {3}>{4}>{6} || {7} || {8} || {9}", i, speedingTableR[i - 1], speedingTableR[i], speedingTableRTest[i - 1], speedingTableRTest[i], speedingTableR[i + 1], speedingTableRTest[i + 1], s1, s2, s3, firstLineInvisible));
                }
                // Ggl speeds are only checked when UseGglGwb is off. With it on, Ggl membership
                // can shift after erasure.
                if(settings.UseGglGwb)
                    continue;
                if (Math.Abs(speedingTableG[i] - speedingTableGTest[i]) > 1)
                {
                    string s1 = "";
                    string s2 = "";
                    for (int j = 0; j < speedingTableGTest.Count; j++)
                    {
                        s1 += " " + speedingTableG[j].ToString("0");
                        s2 += " " + speedingTableGTest[j].ToString("0");
                    }
                    List<float> speedingTableRTest2 = new List<float>();
                    List<float> speedingTableGTest2 = new List<float>();
                    CreateSpeedingTables(zugehoerigesGgl, allEntrysRGMerged, out speedingTableRTest2, out speedingTableGTest2, speedLimit, useGglData, settings.UseDebugGgl, false);
                    string s3 = "";
                    for (int j = 0; j < speedingTableGTest.Count; j++)
                    {
                        s3 += " " + speedingTableGTest2[j].ToString("0");
                    }

                    throw new Exception(string.Format("Interne Vmax-Inkonstenz Ggl a{0}{10} =>{1}>{2}>{5} != {3}>{4}>{6} || {7} || {8} || {9}", i, speedingTableG[i - 1], speedingTableG[i], speedingTableGTest[i - 1], speedingTableGTest[i], speedingTableG[i + 1], speedingTableGTest[i + 1], s1, s2, s3, firstLineInvisible));
                }
            }
            if (settings.ShowLinePadding)
            {
                int safeCounter = 0;
                // The loop starts at -1 so that a spacer can also be inserted before the first
                // row.
                for (int i = -1; i < verticalSpacingCleanup.Count; i++)
                {
                    FplZeile z1 = i < 0 ? null : verticalSpacingCleanup[i];
                    FplZeile z2 = i - 1 < 0 ? z1 : verticalSpacingCleanup[i - 1];
                    FplZeile z4 = i + 1 >= verticalSpacingCleanup.Count ? null : verticalSpacingCleanup[i + 1];
                    if (NeedSpaceline(settings, z1, z2, z4, zugehoerigesGgl, speedingTableR.ToArray(), speedingTableG.ToArray(), speedingTableGNTD.ToArray(), speedingTableGNTG.ToArray(), i + 4, useGglData))
                    {
                        FplZeile addition = new FplZeile();
                        if (z1 != null && z1.FplSaegelinien != null)
                        {
                            addition.FplSaegelinien = z1.FplSaegelinien;
                        }
                        if (z1 != null && z1.Fplkm != null)
                        {
                            addition.Fplkm = new FplZeile.Entrykm();
                            if (z1.Fplkm.HasKmSprung)
                                addition.Fplkm.km = z1.Fplkm.FplkmNeu;
                            else
                                addition.Fplkm.km = z1.Fplkm.km;
                        }
                        // The spacer takes the previous row's saw count and its km, using the new
                        // km after a km jump. This keeps the sawtooth and km columns continuous
                        // across the gap.
                        verticalSpacingCleanup.Insert(i + 1, addition);
                        // The entry at i + 4 is duplicated so the spacer shows the same speed as
                        // the row it follows.
                        speedingTableR.Insert(i + 4, speedingTableR[i + 4]);
                        speedingTableG.Insert(i + 4, speedingTableG[i + 4]);
                        speedingTableGNTD.Insert(i + 4, speedingTableGNTD[i + 4]);
                        speedingTableGNTG.Insert(i + 4, speedingTableGNTG[i + 4]);
                        safeCounter++;
                        // More than 50 spacers in a row throws. This guards against NeedSpaceline
                        // returning true forever.
                        if (safeCounter > 50)
                            throw new Exception("Interner Overflow");
                        // Skip the newly inserted spacer so it is not itself tested for padding.
                        i++;
                    }
                    else
                        safeCounter = 0;
                }
            }
            List<float> speedingTableRTest3 = new List<float>();
            List<float> speedingTableGTest3 = new List<float>();
            CreateSpeedingTables(zugehoerigesGgl, verticalSpacingCleanup, out speedingTableRTest3, out speedingTableGTest3, speedLimit, useGglData, settings.UseDebugGgl, false);
            for (int i = 0; i < speedingTableRTest3.Count; i++)
            {
                // The tables must still match after padding, otherwise "b" is thrown.
                if (Math.Abs(speedingTableR[i] - speedingTableRTest3[i]) > 1)
                    throw new Exception("b");
            }
            return verticalSpacingCleanup;
        }

        private bool CanErase(LineStringConversionSettings settings, FplZeile prev, FplZeile prev2, FplZeile cur, FplZeile next, Dictionary<FplZeile, FplZeile> zugehoerigesGgl, float[] speedLimits, float[] speedLimitsG, float[] speedLimitsGNT, float[] speedLimitsGGNT, int speedLimitIndexBefore, Func<FplZeile, bool> useGglData)
        {
            // Settings is a struct passed by value, so clearing ShowStyleInformation here only
            // affects this probe. It keeps style text from making the row look non-empty.
            settings.ShowStyleInformation = false;
            // A row where the speed changes is never erased.
            if (Math.Abs(speedLimits[speedLimitIndexBefore + 1] - speedLimits[speedLimitIndexBefore]) > 1)
                return false;
            // The five-entry window spans two before, the current entry, and two after, skipping
            // the row under test. Index 2 is therefore the gap that would close if the row were
            // removed.
            if (NeedSpaceline(settings, prev, prev2, next, zugehoerigesGgl, 
                new float[] { speedLimits[speedLimitIndexBefore - 2], speedLimits[speedLimitIndexBefore - 1], speedLimits[speedLimitIndexBefore], speedLimits[speedLimitIndexBefore + 2], speedLimits[speedLimitIndexBefore + 3] }, 
                new float[] { speedLimitsG[speedLimitIndexBefore - 2], speedLimitsG[speedLimitIndexBefore - 1], speedLimitsG[speedLimitIndexBefore], speedLimitsG[speedLimitIndexBefore + 2], speedLimitsG[speedLimitIndexBefore + 3] },
                new float[] { speedLimitsGNT[speedLimitIndexBefore - 2], speedLimitsGNT[speedLimitIndexBefore - 1], speedLimitsGNT[speedLimitIndexBefore], speedLimitsGNT[speedLimitIndexBefore + 2], speedLimitsGNT[speedLimitIndexBefore + 3] },
                new float[] { speedLimitsGGNT[speedLimitIndexBefore - 2], speedLimitsGGNT[speedLimitIndexBefore - 1], speedLimitsGGNT[speedLimitIndexBefore], speedLimitsGGNT[speedLimitIndexBefore + 2], speedLimitsGGNT[speedLimitIndexBefore + 3] }, 
                2, useGglData))
                return false;
            bool useGgl = useGglData(next) || useGglData(cur) || useGglData(prev) || useGglData(prev2);
            FplZeile z1 = useGglData(cur) ? (cur != null && zugehoerigesGgl.ContainsKey(cur) ? zugehoerigesGgl[cur] : null) : null;
            FplZeile z2 = useGglData(prev) ? (prev != null && zugehoerigesGgl.ContainsKey(prev) ? zugehoerigesGgl[prev] : null) : null;
            FplZeile z3 = useGglData(prev2) ? (prev2 != null && zugehoerigesGgl.ContainsKey(prev2) ? zugehoerigesGgl[prev2] : null) : null;
            int speedLimitReference = -1;
            int speedLimitReference2 = -1;
            int z1Saege = cur != null ? cur.FplSaegelinien == null ? 0 : cur.FplSaegelinien.FplAnzahl : 0;
            int z2Saege = prev != null ? (prev.FplSaegelinien == null ? 0 : prev.FplSaegelinien.FplAnzahl) : z1Saege;
            int z4Saege = next != null ? (next.FplSaegelinien == null ? 0 : next.FplSaegelinien.FplAnzahl) : z1Saege;
            if (settings.ShowSaegezahnEnde)
            {
                // With ShowSaegezahnEnde set, a row whose saw count dips below both neighbours, or
                // rises above either one, marks a sawtooth edge and must stay.
                if (z2Saege > z1Saege && z4Saege > z1Saege)
                    return false;
                if (z2Saege < z1Saege || z4Saege < z1Saege)
                    return false;
            }
            LineStringConversionSettings newSettings = settings;
            if (useGgl)
                newSettings.UseGgl = true;
            string stringTest = cur.ToString(newSettings, prev, z2, prev2, z3, z1, null, speedLimits, speedLimitsG, speedLimitsGNT, speedLimitsGGNT, speedLimitIndexBefore, ref speedLimitReference, ref speedLimitReference2, null, null);
            stringTest = stringTest.Replace("\t", "").Trim();
            // A row is erasable only if it renders to nothing but tabs and whitespace.
            if (String.IsNullOrEmpty(stringTest))
                return true;
            return false;
        }

        private bool NeedSpacelineSpeed(LineStringConversionSettings settings, float[] speedLimits1, float[] speedLimitsG1, int speedLimitIndexBetween, bool useGglData)
        {
            float[] speedingTableR = speedLimits1;
            float[] speedingTableG = speedLimitsG1;
            float value_1 = speedingTableR[speedLimitIndexBetween - 2];
            float value0 = speedingTableR[speedLimitIndexBetween - 1];
            float value1 = speedingTableR[speedLimitIndexBetween];
            float value2 = speedingTableR[speedLimitIndexBetween + 1];
            if(!useGglData)
                speedingTableG = speedingTableR;
            float valueG_1 = speedingTableG[speedLimitIndexBetween - 2];
            float valueG0 = speedingTableG[speedLimitIndexBetween - 1];
            float valueG1 = speedingTableG[speedLimitIndexBetween];
            float valueG2 = speedingTableG[speedLimitIndexBetween + 1];
            // A spacer is needed when the speed changes on both sides of the gap, that is, from
            // the previous row into this one and from this one into the next.
            if (Math.Abs(value0 - value1) + Math.Abs(valueG0 - valueG1) > 1 &&
                Math.Abs(value1 - value2) + Math.Abs(valueG1 - valueG2) > 1)
                return true;
            // A spacer is also needed when the speed changed just before and changes again after,
            // and R and G differ at the previous row.
            if (Math.Abs(value0 - value_1) + Math.Abs(valueG0 - valueG_1) > 1 &&
                Math.Abs(value1 - value2) + Math.Abs(valueG1 - valueG2) > 1 && 
                Math.Abs(value0 - valueG0) > 1)
                return true;
            return false;
        }

        private bool NeedSpaceline(LineStringConversionSettings settings, FplZeile prev, FplZeile prev2, FplZeile next, Dictionary<FplZeile, FplZeile> zugehoerigesGgl, float[] speedLimits, float[] speedLimitsG, float[] speedLimitsGNT, float[] speedLimitsGGNT, int speedLimitIndexBetween, Func<FplZeile, bool> useGglData)
        {
            settings.ShowStyleInformation = false;
            // No spacer goes above the very first row.
            if (prev == null)
                return false;
            if (next == null)
            {
                // After the last row, a spacer is added only when that row ends with a km jump.
                if (prev.Fplkm != null && prev.Fplkm.HasKmSprung)
                    return true;
                return false;
            }
            // useGgl is fixed to true, so the G table is always compared here.
            bool useGgl = true;
            if(NeedSpacelineSpeed(settings, speedLimits, speedLimitsG, speedLimitIndexBetween, useGgl))
                return true;
            if (settings.Use1ab2abAlways && NeedSpacelineSpeed(settings, speedLimitsGNT, speedLimitsGGNT, speedLimitIndexBetween, useGgl))
                return true;
            // Two km jumps in a row need a spacer so both new km values can be shown.
            if (prev.Fplkm != null && next.Fplkm != null && prev.Fplkm.HasKmSprung && next.Fplkm.HasKmSprung)
                return true;
            string s1 = "";
            string s2 = "";
            FplZeile z1 = useGglData(next) ? (next != null && zugehoerigesGgl.ContainsKey(next) ? zugehoerigesGgl[next] : null) : null;
            FplZeile z2 = useGglData(prev) ? (prev != null && zugehoerigesGgl.ContainsKey(prev) ? zugehoerigesGgl[prev] : null) : null;
            FplZeile z3 = useGglData(prev2) ? (prev2 != null && zugehoerigesGgl.ContainsKey(prev2) ? zugehoerigesGgl[prev2] : null) : null;
            LineStringConversionSettings newSettings = settings;
            if (useGgl)
                newSettings.UseGgl = true;
            bool spacingMustBeAdded;
            next.NoTimePartToString(ref s1, ref s2, newSettings, prev, z2, prev2, z3, z1, null, speedLimits, speedLimitsG, speedLimitsGNT, speedLimitsGGNT, speedLimitIndexBetween, out spacingMustBeAdded, null, null);
            if (spacingMustBeAdded)
                return true;
            return false;
        }

        private Buchfahrplan.LineStringConversionSettings ApplyAuto(Buchfahrplan.LineStringConversionSettings old)
        {
            // A GNT column forces the 1a/2a/1b/2b layout and the GNT symbol resolution.
            if (GNTSpalte)
            {
                old.Use1ab2abAlways = true;
                old.ResolveGNTAlways = true;
            }
            // Seconds are switched on as soon as one non-auxiliary arrival or departure has
            // nonzero seconds.
            if (old.ShowSecondAuto && Zeilen != null)
            {
                foreach (var z1 in Zeilen)
                {
                    if (z1.FplAnk != null && z1.FplAnk.FplEintrag == FplZeile.EntryAnk.EnumFplEintrag.Hilfseintrag)
                        continue;
                    if ((z1.FplAnk == null || z1.FplAnk.Ank.Second == 0) &&
                        (z1.FplAbf == null || z1.FplAbf.Abf.Second == 0))
                        continue;
                    old.ShowSeconds = true;
                    break;
                }
            }
            return old;
        }

        public void ResetTimes(Zug zg, List<string> errorMessages)
        {
            FplZeile z = null;
            Zug.FahrplanEintrag z_t = null;
            Zug.FahrplanEintrag z_t1 = null;
            int i = 0;
            int j = 0;
            Zug.FahrplanEintrag lastMergedEntry = null;
            List<string> myBfplPointNames = new List<string>(from t in this.Zeilen where t.FplName != null select t.FplName.FplNameText);

            while (i < Zeilen.Length)
            {
                z = Zeilen[i];
                // Both indices are clamped to the last entry, so z_t1 equals z_t at the end of the
                // timetable.
                z_t = zg.Eintraege[Math.Min(j, zg.Eintraege.Length - 1)];
                z_t1 = zg.Eintraege[Math.Min(j + 1, zg.Eintraege.Length - 1)];
                z.FplAnk = null;
                z.FplAbf = null;
                z.FplRichtungswechsel = false;
                if (z.FplName == null)
                {
                    i++;
                    continue;
                }
                // Entries whose FplEintrag is 1 are skipped in the train's list.
                if (z_t.FplEintrag == 1 && j < zg.Eintraege.Length)
                {
                    j++;
                    continue;
                }
                // When a station repeats, the later entry carrying more valid times (year > 1900)
                // is used. For example, an arrival-only entry followed by one with both times
                // picks the second.
                if(z_t.Betrst == z_t1.Betrst && j < zg.Eintraege.Length)
                {
                    int infoDataCount = 0;
                    if (z_t.Ank.Year > 1900)
                        infoDataCount++;
                    if (z_t.Abf.Year > 1900)
                        infoDataCount++;
                    for (int found = j; found < zg.Eintraege.Length; found++)
                    {
                        Zug.FahrplanEintrag check = zg.Eintraege[Math.Min(found, zg.Eintraege.Length - 1)];
                        int checkCount = 0;
                        if (check.Ank.Year > 1900)
                            checkCount++;
                        if (check.Abf.Year > 1900)
                            checkCount++;
                        if (z_t.Betrst != check.Betrst)
                        {
                            break;
                        }
                        if (check.FplEintrag == 1)
                            continue;
                        if (checkCount > infoDataCount)
                        {
                            j = found;
                        }
                    }
                    z_t = zg.Eintraege[j];
                    z_t1 = zg.Eintraege[Math.Min(j + 1, zg.Eintraege.Length - 1)];
                }
                // A station that is missing from this timetable is reported and skipped, and the
                // row index stays put.
                if (!myBfplPointNames.Contains(z_t.Betrst) && j < zg.Eintraege.Length)
                {
                    if (errorMessages != null)
                        errorMessages.Add(string.Format("ResetTimes: Warning: Btrst not found: Jumped over {0}", z_t.Betrst));
                    j++;
                    continue;
                }
                // Counter-track rows take the times of the current entry, or of the last merged
                // one, without advancing j. This way the paired regular row gets the same times.
                if (z.FplRglGgl == 3)
                {
                    if (z_t.Betrst == z.FplName.FplNameText)
                    {
                        if (z_t.Ank.Year > 1900)
                        {
                            z.FplAnk = new FplZeile.EntryAnk();
                            z.FplAnk.Ank = z_t.Ank;
                            z.FplAnk.FplEintrag = (FplZeile.EntryAnk.EnumFplEintrag)z_t.FplEintrag;
                        }
                        if (z_t.Abf.Year > 1900)
                        {
                            z.FplAbf = new FplZeile.EntryAbf();
                            z.FplAbf.Abf = z_t.Abf;
                        }
                        z.FplRichtungswechsel = z_t.FzgVerbandAktion > 0;
                    }
                    else if (lastMergedEntry != null && lastMergedEntry.Betrst == z.FplName.FplNameText)
                    {
                        if (lastMergedEntry.Ank.Year > 1900)
                        {
                            z.FplAnk = new FplZeile.EntryAnk();
                            z.FplAnk.Ank = lastMergedEntry.Ank;
                            z.FplAnk.FplEintrag = (FplZeile.EntryAnk.EnumFplEintrag)lastMergedEntry.FplEintrag;
                        }
                        if (lastMergedEntry.Abf.Year > 1900)
                        {
                            z.FplAbf = new FplZeile.EntryAbf();
                            z.FplAbf.Abf = lastMergedEntry.Abf;
                        }
                        z.FplRichtungswechsel = lastMergedEntry.FzgVerbandAktion > 0;
                    }
                    i++;
                }
                else if (z_t.Betrst == z.FplName.FplNameText)
                {
                    if (z_t.Ank.Year > 1900)
                    {
                        z.FplAnk = new FplZeile.EntryAnk();
                        z.FplAnk.Ank = z_t.Ank;
                        z.FplAnk.FplEintrag = (FplZeile.EntryAnk.EnumFplEintrag)z_t.FplEintrag;
                    }
                    if (z_t.Abf.Year > 1900)
                    {
                        z.FplAbf = new FplZeile.EntryAbf();
                        z.FplAbf.Abf = z_t.Abf;
                    }
                    z.FplRichtungswechsel = z_t.FzgVerbandAktion > 0;
                    lastMergedEntry = z_t;
                    i++;
                    j++;
                    if (z_t.Betrst == z_t1.Betrst)
                    {
                        j++;
                    }
                }
                else
                    i++;
            }
        }

        public void ResetTrainGuessings(bool wirbelstrom, bool laengeLoks)
        {
            if (wirbelstrom)
            {
                // Only BR prefixes are checked. For example, "406 + 406" sets the eddy-current
                // brake.
                Wirbelstrombremse = (BR ?? "").StartsWith("403") || (BR ?? "").StartsWith("406") || (BR ?? "").StartsWith("407") || (BR ?? "").StartsWith("ICE3") || (BR ?? "").StartsWith("ICE 3");
            }
            if (laengeLoks)
            {
                string[] splits = (BR ?? "").Split(new string[]{"+"}, StringSplitOptions.RemoveEmptyEntries);
                LaengeLoks = 0;
                foreach (var lok in splits)
                {
                    // Each part of BR starting with 1 or 2, or E/V not followed by T, adds 19.58
                    // m. For example, "101+218" gives 39.16 m, capped at Laenge.
                    if (lok.Trim().StartsWith("1") || lok.Trim().StartsWith("2"))
                        LaengeLoks += 19.58f;
                    if ((lok.Trim().StartsWith("E") || lok.Trim().StartsWith("V")) && lok.Trim().Length > 2 && lok.Trim()[1] != 'T')
                        LaengeLoks += 19.58f;
                }
                LaengeLoks = Math.Min(LaengeLoks, Laenge);
            }
        }

        public void RemoveInvalidVmax(bool lessZero, bool valZero)
        {
            foreach (var z in Zeilen)
            {
                if (z.FplvMax != null)
                {
                    // A vMax is dropped when it is zero and valZero is set, or negative and
                    // lessZero is set.
                    if (!((z.FplvMax.vMax != 0 || !valZero)
                        && (!(z.FplvMax.vMax < 0) || !lessZero)))
                    {
                        z.FplvMax = null;
                    }
                }
                if (z.FplvMaxGNT != null)
                {
                    if (!((z.FplvMaxGNT.vMax != 0 || !valZero)
                        && (!(z.FplvMaxGNT.vMax < 0) || !lessZero)))
                    {
                        z.FplvMaxGNT = null;
                    }
                }
            }
        }

        public void RemoveEdgeTimes(bool forceFirst, bool forceLast, bool autoFirst, bool autoLast)
        {
            FplZeile firstTimeEdgeOrNull = null;
            FplZeile lastTimeEdgeOrNull = null;
            foreach (var t in Zeilen)
            {
                if (t.FplAnk == null && t.FplAbf == null)
                    continue;
                if (firstTimeEdgeOrNull == null)
                    firstTimeEdgeOrNull = t;
                lastTimeEdgeOrNull = t;
            }
            bool startStation = false;
            if (autoFirst && firstTimeEdgeOrNull != null && firstTimeEdgeOrNull.FplName != null && firstTimeEdgeOrNull.FplName.FplNameText != null && Zuglauf != null)
            {
                // The first timed row counts as the start station when its name appears in
                // Zuglauf, or when it contains the first " - " part of Zuglauf. Its arrival is
                // then removed.
                if (Zuglauf.Contains(firstTimeEdgeOrNull.FplName.FplNameText))
                    startStation = true;
                else if (firstTimeEdgeOrNull.FplName.FplNameText.Contains((Zuglauf ?? "").Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries)[0]))
                    startStation = true;
            }
            bool endStation = false;
            if (autoLast && lastTimeEdgeOrNull != null && lastTimeEdgeOrNull.FplName != null && lastTimeEdgeOrNull.FplName.FplNameText != null && Zuglauf != null)
            {
                if (Zuglauf.Contains(lastTimeEdgeOrNull.FplName.FplNameText))
                    endStation = true;
                else if (lastTimeEdgeOrNull.FplName.FplNameText.Contains((Zuglauf ?? "").Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries)[(Zuglauf ?? "").Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries).Length - 1]))
                    endStation = true;
            }
            if (firstTimeEdgeOrNull != null && (forceFirst || startStation))
                firstTimeEdgeOrNull.FplAnk = null;
            if (lastTimeEdgeOrNull != null && (forceLast || endStation))
                lastTimeEdgeOrNull.FplAbf = null;
        }

        public void RemoveGNT(bool includeVmax, bool includeIcon)
        {
            foreach (var t in Zeilen)
            {
                if(includeVmax)
                    t.FplvMaxGNT = null;
                if(includeIcon)
                if (t.FplIcon != null && (t.ContainsIcon(3) || t.ContainsIcon(4)))
                {
                    List<FplZeile.EntryIcon> icons = new List<FplZeile.EntryIcon>();
                    foreach (var to in t.FplIcon)
                    {
                        if (to.FplIconNr == 3 || to.FplIconNr == 4)
                            continue;
                        icons.Add(to);
                    }
                    t.FplIcon = icons.ToArray();
                }
            }
            GNTSpalte = false;
        }

        public Buchfahrplan Outsource(int startIndex)
        {
            Buchfahrplan b = new Buchfahrplan();
            b.BR = this.BR;
            b.Bremsh = this.Bremsh;
            b.BremsstellungZug = this.BremsstellungZug;
            b.DateiFpn = this.DateiFpn;
            b.DateiTrn = this.DateiTrn;
            b.Gattung = this.Gattung;
            b.GNTSpalte = this.GNTSpalte;
            b.kmStart = this.kmStart;
            b.Laenge = this.Laenge;
            b.Masse = this.Masse;
            b.MBrh = this.MBrh;
            b.Nummer = this.Nummer;
            b.spMax = this.spMax;
            b.Zuglauf = this.Zuglauf;
            b.Zeilen = this.Zeilen;
            b.Wirbelstrombremse = this.Wirbelstrombremse;
            b.LaengeLoks = this.LaengeLoks;
            b.Verkehrstage = this.Verkehrstage;
            b.MindestAchsenGebremst = this.MindestAchsenGebremst;
            b.Grenzlast = this.Grenzlast;
            // toCopy starts at startIndex and reference keeps rows 0..startIndex. The row at
            // startIndex appears in both: here as a fresh copy, in the new timetable as the
            // original object.
            FplZeile[] toCopy = new FplZeile[Zeilen.Length - startIndex];
            Array.Copy(Zeilen, startIndex, toCopy, 0, toCopy.Length);
            FplZeile[] reference = new FplZeile[startIndex + 1];
            Array.Copy(Zeilen, 0, reference, 0, reference.Length);
            foreach (var t in toCopy)
            {
                if (t.Fplkm == null)
                    continue;
                // The new kmStart is the first km found from the split row on, with the new km
                // taken after a jump.
                if(t.Fplkm.HasKmSprung)
                    b.kmStart = t.Fplkm.FplkmNeu;
                else
                    b.kmStart = t.Fplkm.km;
                break;
            }
            FplZeile newZeile = new FplZeile();
            newZeile.FahrstrStrecke = toCopy[0].FahrstrStrecke;
            newZeile.FplAbf = toCopy[0].FplAbf;
            newZeile.FplAnk = toCopy[0].FplAnk;
            newZeile.FplIcon = toCopy[0].FplIcon;
            newZeile.Fplkm = toCopy[0].Fplkm;
            newZeile.FplLaufweg = toCopy[0].FplLaufweg;
            newZeile.FplName = toCopy[0].FplName;
            newZeile.FplNameRechts = toCopy[0].FplNameRechts;
            newZeile.FplRglGgl = toCopy[0].FplRglGgl;
            newZeile.FplRichtungswechsel = false;
            newZeile.FplSaegelinien = toCopy[0].FplSaegelinien;
            newZeile.FplSignaltyp = toCopy[0].FplSignaltyp;
            newZeile.FplTunnel = toCopy[0].FplTunnel;
            newZeile.FplvMax = toCopy[0].FplvMax;
            newZeile.FplvMaxGNT = toCopy[0].FplvMaxGNT;
            reference[reference.Length - 1] = newZeile;
            toCopy[0].FplRichtungswechsel = false;

            // The split row inherits the last vMax seen up to the split, so the new timetable
            // starts with a speed.
            FplZeile.EntryvMax vmax = null;
            FplZeile.EntryvMax vmaxGNT = null;
            foreach (var t in reference)
            {
                if (t.FplvMax != null)
                    vmax = t.FplvMax;
                if (t.FplvMaxGNT != null)
                    vmaxGNT = t.FplvMaxGNT;
            }
            if (toCopy[0].FplvMax == null)
                toCopy[0].FplvMax = vmax;
            if (toCopy[0].FplvMaxGNT == null)
                toCopy[0].FplvMaxGNT = vmaxGNT;
            if (toCopy[0].Fplkm == null)
            {
                toCopy[0].Fplkm = new FplZeile.Entrykm();
                toCopy[0].Fplkm.km = b.kmStart;
            }
            else
            {
                // The km jump is dropped on both halves. The new half starts at the post-jump km
                // and the old half ends at the pre-jump km.
                FplZeile.Entrykm km = new FplZeile.Entrykm();
                if (toCopy[0].Fplkm.HasKmSprung)
                    km.km = toCopy[0].Fplkm.FplkmNeu;
                else
                    km.km = toCopy[0].Fplkm.km;
                toCopy[0].Fplkm = km;
            }
            if (newZeile.Fplkm == null)
            { }
            else
            {
                FplZeile.Entrykm km = new FplZeile.Entrykm();
                km.km = newZeile.Fplkm.km;
                newZeile.Fplkm = km;
            }

            
            b.Zeilen = toCopy;
            // This instance is trimmed in place. Callers must use the returned object for the
            // rest.
            Zeilen = reference;
            return b;
        }

        public static void SplitBuchfpl(Zusi z1)
        {
            List<Buchfahrplan> bfs = new List<Buchfahrplan>();
            foreach (Buchfahrplan bf in z1.Buchfahrplaene)
            {
                Buchfahrplan currentInbetween = bf;
                bfs.Add(currentInbetween);
                string[] allNumbs = (currentInbetween.Nummer ?? "").Split(new string[] { "_", "/", "\\", " " }, StringSplitOptions.RemoveEmptyEntries);
                string[] gattNumbers = (currentInbetween.Gattung ?? "").Split(new string[] { "_", "/", "\\", " " }, StringSplitOptions.RemoveEmptyEntries);
                string[] zuglaufParts = (currentInbetween.Zuglauf ?? "").Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries);
                if (zuglaufParts.Length <= 1)
                    continue;

                List<string> bfNames = new List<string>();
                List<int> bfNamesOff = new List<int>();
                int counter = -1;
                foreach (FplZeile fplz in currentInbetween.Zeilen)
                {
                    counter++;
                    if (fplz.FplAnk == null || fplz.FplAbf == null)
                        continue;
                    if (fplz.FplName == null)
                        continue;
                    bfNames.Add(fplz.FplName.FplNameText);
                    bfNamesOff.Add(counter);
                }
                int refOff = 0;
                int refOffRef = 0;
                for (int i = 0; i < allNumbs.Length - 1; i++)
                {
                    // The split point is a Zuglauf part spread evenly over the numbers. For
                    // example, with 3 numbers and 5 parts, i = 0 gives part 1 and i = 1 gives part
                    // 2.
                    int zuglaufSplit = 1 + i * (zuglaufParts.Length - 1) / allNumbs.Length;
                    string searchItem = zuglaufParts[zuglaufSplit];
                    for (int j = 0; j < bfNames.Count; j++)
                    {
                        // Stations are searched from the middle outward: mid, mid-1, mid+1, mid-2
                        // and so on. For example, with 5 names the order is 2, 1, 3, 0, 4.
                        int preferred = (bfNames.Count - 1) / 2 + ((j + 1) / 2) * ((j % 2) * 2 - 1);
                        string compareBA = bfNames[preferred];
                        int off = bfNamesOff[preferred];
                        if (compareBA.Contains(searchItem))
                        {
                            Buchfahrplan bak = currentInbetween;
                            // off is an index into the original rows, while currentInbetween has
                            // lost refOff rows.
                            currentInbetween = currentInbetween.Outsource(off - refOff);
                            refOff = off;
                            bfs.Add(currentInbetween);
                            string[] parts1 = new string[zuglaufSplit + 1 - refOffRef];
                            Array.Copy(zuglaufParts, refOffRef, parts1, 0, parts1.Length);
                            string[] parts2 = new string[zuglaufParts.Length - zuglaufSplit];
                            Array.Copy(zuglaufParts, zuglaufSplit, parts2, 0, parts2.Length);
                            refOffRef = zuglaufSplit;
                            bak.Zuglauf = string.Join(" - ", parts1);
                            currentInbetween.Zuglauf = string.Join(" - ", parts2);
                            bak.Nummer = allNumbs[i];
                            currentInbetween.Nummer = allNumbs[i + 1];
                            // Gattung parts are spread over the numbers in the same way. When
                            // there is one Gattung, index 0 is always used.
                            bak.Gattung = gattNumbers[i * (gattNumbers.Length - 1) / (allNumbs.Length - 1)];
                            currentInbetween.Gattung = gattNumbers[(i + 1) * (gattNumbers.Length - 1) / (allNumbs.Length - 1)];
                            break;
                        }
                    }
                }
            }
            z1.Buchfahrplaene = bfs.ToArray();
        }
        #region old Verkehrstage stuff
        [Obsolete]
        public static Dictionary<string, string> LoadVerkehrstageTransformFromFile(string path)
        {
            return LoadVerkehrstageTransformFromString(File.ReadAllText(path, Encoding.UTF8));
        }

        [Obsolete]
        public static Dictionary<string, string> LoadVerkehrstageTransformFromString(string content)
        {
            var lines = content.Replace("\"", "").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            var dicTemp = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            var invalids = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var line in lines)
            {
                var splits = line.Split(new[] { ";", ",", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                if (splits.Length < 2)
                    continue;
                if (invalids.ContainsKey(splits[0]))
                    continue;
                if (StringComparer.InvariantCultureIgnoreCase.Compare(splits[1], "tgl") == 0 || StringComparer.InvariantCultureIgnoreCase.Compare(splits[1], "tgl.") == 0)
                    splits[1] = "";
                if (dicTemp.ContainsKey(splits[0]))
                {
                    if (dicTemp[splits[0]] == splits[1])
                        continue;
                    invalids.Add(splits[0], null);
                    dicTemp.Remove(splits[0]);
                    continue;
                }
                dicTemp.Add(splits[0], splits[1]);
            }
            return dicTemp;
        }

        [Obsolete]
        public void ResetVerkehrstage(Dictionary<string, string> data)
        {
            if (data.ContainsKey(Nummer))
                Verkehrstage = data[Nummer];
        }
        #endregion

        public void ResetGglAufgleisfahrstrassen()
        {
            float lastLocation = -1;
            bool hadFstr = false;
            foreach (var z in Zeilen)
            {
                // Only the first run of value-2 rows is scanned. The method returns at the first
                // other row after it.
                if (z.FplRglGgl != 2 && hadFstr)
                    return;
                if (z.FplRglGgl != 2)
                    continue;
                hadFstr = true;
                // Two consecutive value-2 rows at the same FplLaufweg become a counter-track pair.
                // A type-10 signal on the second one loses its signal and name.
                if (z.FplLaufweg != lastLocation)
                {
                    lastLocation = z.FplLaufweg;
                }
                else
                {
                    z.FplRglGgl = 3;
                    lastLocation = -1;
                    if (z.FplSignaltyp != null)
                        if (z.FplSignaltyp.FplSignaltypNr == 10)
                        {
                            z.FplSignaltyp = null;
                            z.FplName = null;
                        }
                }
            }
        }

        public void CorrectLauflaengen(float unerheblichkeitsgrenze)
        {
            float zero = 0;
            float zero_t = float.MinValue;
            foreach (var t in Zeilen)
            {
                // A backward jump in distance bigger than the threshold is added to this and all
                // later rows. For example, values 100, 5, 10 become 100, 100, 105.
                if (t.FplLaufweg + zero + unerheblichkeitsgrenze < zero_t)
                    zero = zero_t - t.FplLaufweg;
                t.FplLaufweg += zero;
                zero_t = t.FplLaufweg;
            }
        }

        #region IFormattable Members
        /// <summary>
        /// <para xml:lang="de-DE">Formatobjekt mit Daten ohne Layoutsteuerbefehlen ausgeben, um diese weiter zu verarbeiten</para>
        /// <para>Return a format object without any additional layout</para>
        /// </summary>
        private class FormatedZuglauf : IFormattable
        {
            public FormatedZuglauf(Buchfahrplan parent, bool deleteRP, bool deleteMg, bool deleteLok)
            {
                Parent = parent;
                DeleteRP = deleteRP;
                DeleteMg = deleteMg;
                DeleteLok = deleteLok;
            }

            public Buchfahrplan Parent { get; set; }
            public bool DeleteRP { get; set; }
            public bool DeleteMg { get; set; }
            public bool DeleteLok { get; set; }

            public override string ToString()
            {
                return ToString("Nummer", null);
            }

            #region IFormattable Members
            public string ToString(string format, IFormatProvider provider)
            {
                if (string.IsNullOrEmpty(format))
                    format = "Nummer";

                string[] splits = format.Split(new string[] { "," }, StringSplitOptions.None);
                string formatObject = splits[0];
                string innerChild = "{0}";
                if (splits.Length > 1)
                {
                    splits[0] = "";
                    // What follows the first comma becomes the inner format. For example,
                    // "MasseT,0" formats the mass in tonnes with "{0:0}".
                    innerChild = "{0:" + string.Join(",", splits).Substring(1) + "}";
                }
                // The "null" format picks text by presence. For example, "null,A,B" yields A when
                // Parent is null and B otherwise.
                if (formatObject == "null")
                    return Parent == null ? splits[1] : splits[2];
                else if (Parent == null)
                    return "";
                else if (formatObject == "Gattung")
                    return string.Format(innerChild, Parent.Gattung);
                else if (formatObject == "Nummer")
                    return string.Format(innerChild, Parent.Nummer);
                else if (formatObject == "Zuglauf")
                    return string.Format(innerChild, Parent.Zuglauf);
                else if (formatObject == "BR")
                    return string.Format(innerChild, Parent.BR);
                else if (formatObject == "MasseT")
                    return string.Format(innerChild, Parent.Masse / 1000d);
                else if (formatObject == "Masse")
                    return string.Format(innerChild, Parent.Masse);
                else if (formatObject == "Laenge")
                    return string.Format(innerChild, Parent.Laenge - (DeleteLok ? Parent.LaengeLoks : 0));
                else if (formatObject == "MBrH")
                    return string.Format(innerChild, Parent.MBrAuto * 100d);
                else if (formatObject == "Bremsstellung")
                    return string.Format(innerChild, Buchfahrplan.BremsstellungToString(Parent.BremsstellungZug, DeleteRP, DeleteMg, Parent.Wirbelstrombremse));
                else if (formatObject == "VmaxKmh")
                    return string.Format(innerChild, Parent.spMax * 3.6);
                else if (formatObject == "Vmax")
                    return string.Format(innerChild, Parent.spMax);
                else if (formatObject == "kmStart")
                    return string.Format(innerChild, Parent.kmStart);
                else if (formatObject == "Verkehrstage.")
                    return string.Format(innerChild, string.IsNullOrEmpty(Parent.Verkehrstage) ? Buchfahrplan.trH("tgl.") : Parent.Verkehrstage);
                else if (formatObject == "Verkehrstage")
                    return string.Format(innerChild, string.IsNullOrEmpty(Parent.Verkehrstage) ? Buchfahrplan.trH("tgl") : Parent.Verkehrstage);
                else if (formatObject == "GL")
                    return string.Format(innerChild, Parent.Grenzlast ? Buchfahrplan.trH("GL") : "");
                else if (formatObject == ".GL")
                    return string.Format(innerChild, Parent.Grenzlast ? " " + Buchfahrplan.trH("GL") : "");
                else if (formatObject == "NummerShort")
                    if (Parent.Nummer == null)
                        return null;
                    else if (Parent.Nummer.Contains("_"))
                        return Parent.Nummer.Split(new string[] { "_" }, StringSplitOptions.None)[0];
                    else
                        return Parent.Nummer;
                else throw new FormatException("Format Child " + innerChild + " not supported");
            }
            #endregion
        }
        #endregion
        #region strings
        /// <summary>
        /// <para xml:lang="de-DE">Formatsettings, die für den Buchfahrplankopf angegeben werden können. Die dort auftauchenden Styleinformationen sind für DE1965 und DE-Zukunft nicht zu gebrauchen</para>
        /// <para>Formatting settings, that can be used for a row header. Capital settings are not useful in DE1965 and DE-Future</para>
        /// </summary>
        public struct LineStringConversionSettings
        {
            /// <summary>
            /// <para xml:lang="de-DE">zeige die Stunden im Bfplkopf iin jeder Zeile</para>
            /// <para>show hours in every column</para>
            /// </summary>
            public bool ShowHours { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige die Stunden im Bfplkopf 1x pro Seite</para>
            /// <para>show hours in first column</para>
            /// </summary>
            public bool ShowFirstHours { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige die Sekunden im Bfplkopf</para>
            /// <para>show seconds</para>
            /// </summary>
            public bool ShowSeconds { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige Entwicklerinformationen</para>
            /// <para>show devel information</para>
            /// </summary>
            public bool ShowStyleInformation { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige die SfS-Vmax-Kammer in der Vmax-Trennspalte</para>
            /// <para>show SFS-speed</para>
            /// </summary>
            public bool ShowSFSSpeed { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige "Der Zug darf diese Geschwindigkeit nicht überschreiten" unten rechts in der Vmax-Trennspalte ANZUZEIGEN</para>
            /// <para>show train length exceeding speed</para>
            /// </summary>
            public bool ShowTrainexeedingSpeed { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige die farblich abgehobene Vmax-Kammer in der Vmax-Trennspalte</para>
            /// <para>show Helleitungen speed</para>
            /// </summary>
            public bool Show123Highleiting { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige Sägezähne, wenn sich die Anzahl Verbindungssäge von dieser Zeile zur Folgezeile ändert</para>
            /// <para>show saw lines, if the amount of saws will change at this line</para>
            /// </summary>
            public bool ShowSaegezaehne { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige selbst am Ende eine normale Säge (Saegenzahn), selbst wenn sich die Anzahl Verbindungssäge von der letzten Zeile zu dieser ändert</para>
            /// <para>show saw lines, if the amount of saw will change in the last or this line</para>
            /// </summary>
            public bool ShowSaegezahnEnde { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige zwischen zwei Zeilen ohne Zeit-, Km- und Vmaxangaben keinen Abstand</para>
            /// <para>show no spacing, if there is neither time, km nor speeding information</para>
            /// </summary>
            public bool ShowLinePadding { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige am Ende von Linien Linien, die den Verlauf der Linie 'Gwb' (= im Gleisbild keine besondere Bedeutung) am Ende nachziehen und dabei überdecken, wenn die Bedeutung von dieser zur nächsten Zeile wechselt (Beispiel: E-Tag auf Gwb)</para>
            /// <para>show line edges on line to be covered with the line 'Gwb' (= not specified in track display) at the end if the standard changes for the next line (Example: E on Gwb)</para>
            /// </summary>
            public bool ShowLineErasure { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">bestimme, ob bei einem Abzwei-G bei einen Bahnhof nur der Bahnhofsnamen angegeben werden soll an der Haltmarke angegeben werden soll oder auch rechts</para>
            /// <para>show Btrst name differently left if it is the edge of 2 lines</para>
            /// </summary>
            public bool ShowNameRechts { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige Tunnelgleissymbol</para>
            /// <para>show tunnel symbol</para>
            /// </summary>
            public bool ShowTunnel { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">entferne überflüssiges Blocksignalsymbol wenn die Signalstellung eingehalten wird (Je stärker das Layout beschränkt wird um so wahrscheinlicher ist der Fall dass das das Blocksignalsymbol einen Bahnhof auf einen Vorangezeigen zeigt)</para>
            /// <para>hide block signal symbol as a Vorsignal, if it is no risk</para>
            /// </summary>
            public bool ShowVsig1 { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige die Sekundenangaben immer in Kindgröße</para>
            /// <para>show seconds at a smaller position</para>
            /// </summary>
            public bool ShowTimeFraction { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">bestimme automatisch, ob Sekunden gezeigt werden soll, aktiviert den Schalter ShowSeconds</para>
            /// <para>show seconds, if they are not 0 (Makes a second check in row creation)</para>
            /// </summary>
            public bool ShowSecondAuto { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige die Haltezeitangabe upper-left</para>
            /// <para>undo assignment to left column, if train stops there for more than 10 seconds</para>
            /// </summary>
            public bool ShowStopTimeHeighleit { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige die Haltstellenangabe upper-left</para>
            /// <para>undo assignment to left column, if it is an openned station</para>
            /// </summary>
            public bool ShowBfHeighleit { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige die Aufgleise-Fahrstraßenangabe upper-left</para>
            /// <para>undo assignment to left column, if it is changing line</para>
            /// </summary>
            public bool ShowSpeedHeighleit { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">nehme am neuen Vmax-Layout teil</para>
            /// <para>use new speed layout</para>
            /// </summary>
            public bool Use3b { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">benutze ein Magsya für eine Vmax-Änderung</para>
            /// <para>allow magia for speed changes</para>
            /// </summary>
            public bool Use2ForSpeed { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">benutze Klickpunkte-Stil, wenn Vmax er es notwendig macht</para>
            /// <para>use klickpunkt style, if speedsetting require it</para>
            /// </summary>
            public bool UseDotStyleFor3 { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">füge eine Spalte am Ende für RGwb-Spalten ein (früher: Streckenschlüssel-Spalte); das Zusatzspaltenlayout gilt für beide Zeilen des Zuges, sodass dann eine unschöne Lücke entsteht, wenn nicht für beide Züge die Zusatzspalten benötigt werden</para>
            /// <para>Show a column at the end for RGwb column (instead on the train header); the additional column layout is common for both columns, so a ugly empty space, if not both columns have additional content</para>
            /// </summary>
            public bool Use6 { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige G-Ggl-Spalte in der RGwb-Spalte in dem Zeile, bei der dessen Rgl von 3 auf 2 wechselt, statt das große R</para>
            /// <para>show G-Ggl in 2/2, where the signal changes between 3 and 2 instead of 2 for each line</para>
            /// </summary>
            public bool UseGgl { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">benutze Ggl-Zeilen, die der g-Gwb-Signalbeschreibung folgen</para>
            /// <para>show every g-Gwb-Signaldescription-row draw like a Ggl-row</para>
            /// </summary>
            public bool UseGglGwb { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">Bahnhöfe und Haltepunkte bekommen dort, wo Ggl/R-Streckenschlüssel das Signal mündet (im realen Zusi bzw. Trainsimworld) ihren eigenen G-Eintrag</para>
            /// <para>Stations and halting points get their own G-Column, where the Ggl/R-Streckenschlüssel merges into the same signal (in real Zusi or Trainsimworld)</para>
            /// </summary>
            public bool UseGglMultiline { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">benutze Gwb-Zeilen, die der DEBUG-Buchplan-GGL-Signalbeschreibung folgen</para>
            /// <para>show every row with signalconfiguration in Debug Buchfahrplan allowing debugging</para>
            /// </summary>
            public bool UseDebugGgl { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">benutze RP-Angaben der relativen Bremsartenangabe, wenn diese durch die Zeilenhöhe ermöglicht wird; die Z-Hilfslinien-Bremsen werden immer gezeigt</para>
            /// <para>use RP in Brake symbol, if it is allowed to use in the correct heigh</para>
            /// </summary>
            public bool UseBremsartRP { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">benutze Mg-Angaben der relativen Bremsartenangabe, wenn diese durch die Zeilenhöhe ermöglicht wird; die Z-Hilfslinien-Bremsen werden immer gezeigt</para>
            /// <para>use Mg in Brake symbol, if it is allowed to use in the correct heigh</para>
            /// </summary>
            public bool UseBremsartMg { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">benutze bei den Laenge-Angaben die Schublokangabe ab; dabei handelt es sich bei TSW um keine bewusste Entscheidung</para>
            /// <para>hide Schublok at Laenge attribute</para>
            /// </summary>
            public bool UseLaengeOfZugOnly { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige immer die Symbole 4' und 5' , auch wenn diese bei der Beschreibung des Bahnsteigs in der Zeile vorher bereits automatisch erzeugt wurden</para>
            /// <para>show per default the symbols 4' and 5' together with the symbols 4 and 5, if it is from the Bahnsteig in previous lines</para>
            /// </summary>
            public bool Use1ab2abAlways { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">übertrage Symbole, die im realen Zusi oder in Trainsimworld in die rechte Spalte an der gleiche Position stehen in der vorherigen Zeile</para>
            /// <para>shift names from left to right if in real Zusi or Trainsimworld the name will appear at right</para>
            /// </summary>
            public bool RelocateRechts { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">plaziert Bahnhöfe, deren Haltstellen & Aufgleis- und Fahrstraßen-Zeilenverschmelzung bei 2 statt bei 1 liegt, in eine neue Zeile und verkleinert deren Trennlinie</para>
            /// <para>move Btrst names to new line on the left in DE1979 unit layout, if there are not much entrys</para>
            /// </summary>
            public bool RelocateMultiliners { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">Signalposition anzeigen</para>
            /// <para>Show Signalpositions</para>
            /// </summary>
            public bool ResolveSignalPos { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeigt Signalnamen am Streckenanfang/-ende durch Anzeigen der Bahnhofshälfte und des Signals</para>
            /// <para>Show Signalnames at edge of the route by showing the station half and the signal</para>
            /// </summary>
            public bool ResolveEndAWB { get; set; }

            /// <summary>
            /// <para xml:lang="de-DE">zeigt LZB Führerstandssituation an</para>
            /// <para>Shows LZB cabin state</para>
            /// </summary>
            public bool ResolveLZB { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeigt PZB90 Führerstandssituation an und Uhrzeitangaben auf Schutzstrecken + ESTW Unterweisung, die mit schweren Bremsungen einhergehen</para>
            /// <para>Shows PZB90 cabin state</para>
            /// </summary>
            public bool ResolveZS { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeigt ETCS Plan B/Senat Führerstandssituation an</para>
            /// <para>Shows ETCS cabin state</para>
            /// </summary>
            public bool ResolveETCS { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">wartet auf eine Fahrt zum anderen Ende einer Hauptstrecke (Binnensymbol Pfeiltyp)</para>
            /// <para>wait for entering main route, so no switching can be made there anymore (arrow type inner symbol)</para>
            /// </summary>
            public bool ResolvePfeilsymbole { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeige Richtungswechsel für 2-Lok-fahrende Wendezüge an</para>
            /// <para>show the change of the drive direction for a push-pull service</para>
            /// </summary>
            public bool ResolveRichtungswechsel { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeigt Sichthindernis an</para>
            /// <para>Shows hindering sight</para>
            /// </summary>
            public bool ResolveNe24 { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeigt Stromausfahrt an (nur Schweiz)</para>
            /// <para>show high getting energy lost (only in Switzerland)</para>
            /// </summary>
            public bool ResolveEl1v3 { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeigt Stromeinfahrt an (nur Schweiz)</para>
            /// <para>show high starting energee (only in Switzerland)</para>
            /// </summary>
            public bool ResolveEl14 { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeigt Stromhalt an (nur Schweiz)</para>
            /// <para>show location of no energy (only in Switzerland)</para>
            /// </summary>
            public bool ResolveEl25 { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">zeigt an, LZB-Ende</para>
            /// <para>Show PZB-Ende</para>
            /// </summary>
            public bool ResolveLZBEnde { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">der GNT-Eintrag mit seinem Symbol benutzt immer ein Puzzegerät</para>
            /// <para>GNT-entry always with it's own puzzle icon</para>
            /// </summary>
            public bool ResolveGNTLong { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">(Umschaltante) zeigt ein Puzzegerätsymbol immer noch an, selbst wenn der GNT-Eintrag in der GNT-Spalte erfolgt. Hat für den Räg-Bremsdruckbrems-Eintrag in genau dieser Zeile keine Auswirkung</para>
            /// <para>(Control brake) Show puzzle symbol, even if GNT value is already shown in the GNT column. Doesn't work for the GNT-entry in it's own line.</para>
            /// </summary>
            public bool ResolveGNTAlways { get; set; }
            /// <summary>
            /// <para xml:lang="de-DE">Ein Oberstromsymbol für die RU-Ausfahrt wird immer gezeigt (Bildsymbol)</para>
            /// <para>A symbol shows the OberstromC allowance, if available</para>
            /// </summary>
            public bool ResolveOberstrom { get; set; }
        }
        #endregion
    }
}
