/*
 * Builds a Buchfahrplan for a train out of Fahrstraßen lookup tables that Init stores in advance.
 * CreateBuchfplFstr takes the main path of timetable entries and Fahrstraßen that ZugDispoState
 * computes, and SplitBuchfplFstr cuts it into sections. CreateBuchfplGglEntrys adds a parallel
 * path to sections on RglGgl 2 or 3, each Fahrstraße is turned into rows, and
 * CreateBuchfplAlignBuchfplEintr moves all rows onto one distance scale. The nested lists are
 * sections, then paths within a section (index 0 is the main path), then the Fahrstraßen of one
 * path in driving order. CreateBuchfpl merges the rows of every path, sorts them by distance and
 * fills header, files and times; Init must run first because the parallel-path search reads its
 * dictionaries.
 */
using System;
using System.Collections.Generic;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiFdl
{
    using static Strecke;
    using static Buchfahrplan;

    /// <summary>
    /// Holds the Fahrstraßen indexes given to Init and the per-instance settings, and turns a Zug
    /// into one or more Buchfahrplan objects through the methods of the Buchfahrplan region.
    /// </summary>
    public class ZusiFdl2
    {
        public ZusiFdl2()
        {
            // Defaults to showing the signal aspect of the secondary signalling; callers may
            // switch it off after construction.
            AnzeigefstrSecondary = true;
            // The state manager gets a reference to this instance, and State is set only here in
            // the shown code.
            State = new StreckenStateManager(this);
        }

        #region Zufällig ermittelte Aktionen

        /// <summary>
        /// Die gemeinsamen Zufallszahlen für Fahrzielaualösung an Knoten, Fahrwegsucheauflösung an Ks-Signalen und Ersatzsignale
        /// </summary>
        private float commonZufall;

        /// <summary>
        /// Die Zufallszahl für Fahrzielaualösung an Knoten
        /// </summary>
        public float ZugFahrzielZufall { get; set; }

        /// <summary>
        /// Die Zufallszahl für Fahrwegsucheauflösung an Ks-Signalen
        /// </summary>
        public float ZugFahrwegsucheZufall { get; set; }

        /// <summary>
        /// Die Zufallszahl für Ersatzsignale
        /// </summary>
        public float ZugErsatzsignalZufall { get; set; }

        /// <summary>
        /// Welches Signalbild soll einem StellungOben-Signal gezeigt werden, wenn das StatusOben-Signalbild eine Anzeigefahrstraße ist. Secondary bedeutet, dass das Signalbild einer Signalisierung nach Streckenplan gezeigt wird.
        /// </summary>
        public bool AnzeigefstrSecondary { get; set; }

        #endregion

        #region Initialization

        /// <summary>
        /// Liste aller Zugaktivitäten.
        /// </summary>
        List<ZugDispoState> AktiveZuege;

        /// <summary>
        /// Liste aller nichtgefahrenen Zugaktivitäten.
        /// </summary>
        List<ZugDispoState> InaktiveZuege;

        /// <summary>
        /// Liste aller Zugaktivitäten, die noch nicht begonnen haben.
        /// </summary>
        List<ZugDispoState> KommendeZuege;

        /// <summary>
        /// Liste der schon von ZusiFdl gespeicherten Stellbefehle (wird nicht ins Buch geschrieben)
        /// </summary>
        List<KeyValuePair<float, Fahrstrasse>> Stellbefehlspeicher;

        /// <summary>
        /// Die Anzahl aller Strelemente in allen Dateien, z.B. um in einer View die Ladebalkenlänge zu bestimmen.
        /// </summary>
        public int TotalStrElemente { get; private set; }

        /// <summary>
        /// Created once in the constructor and bound to this instance.
        /// </summary>
        public StreckenStateManager State { get; private set; }
        #endregion

        #region Daten

        /// <summary>
        /// Stores the four lookup tables and recounts TotalStrElemente. It must be called before
        /// CreateBuchfplFstr, whose parallel-path search reads FstrByStartRef and
        /// FahrstrassenByName.
        /// </summary>
        public void Init(
            Dictionary<Referenz, List<Fahrstrasse>> fstrByStartRef,
            Dictionary<Referenz, List<Fahrstrasse>> fstrByZielRef,
            Dictionary<Fahrstrasse.Signalziel, List<Fahrstrasse>> fstrByLongSigZielRef,
            Dictionary<string, Fahrstrasse> fahrstrassenByName,
            IEnumerable<Zusi> strecken)
        {
            // The dictionaries are kept by reference, so later changes by the caller are seen
            // here.
            FstrByStartRef = fstrByStartRef;
            FstrByZielRef = fstrByZielRef;
            FstrByLongSigZielRef = fstrByLongSigZielRef;
            FahrstrassenByName = fahrstrassenByName;
            // Reset first, so calling Init twice does not add to the earlier count.
            TotalStrElemente = 0;
            foreach (Zusi streckeZusi in strecken)
            {
                // A file without Strecken counts as empty instead of failing.
                foreach (Strecke block in streckeZusi.Strecken ?? new Strecke[0])
                {
                    // Blocks without Streckenelemente add 0. For example, blocks with 10 elements
                    // and with null give a total of 10.
                    TotalStrElemente += block.Streckenelemente == null ? 0 : block.Streckenelemente.Length;
                }
            }
        }

        /// <summary>
        /// Not null if initialized.
        /// </summary>
        public Dictionary<Referenz, List<Fahrstrasse>> FstrByStartRef { get; private set; }
        /// <summary>
        /// Not null if initialized.
        /// </summary>
        public Dictionary<Referenz, List<Fahrstrasse>> FstrByZielRef { get; private set; }
        /// <summary>
        /// Not null if initialized.
        /// </summary>
        public Dictionary<Fahrstrasse.Signalziel, List<Fahrstrasse>> FstrByLongSigZielRef { get; private set; }
        /// <summary>
        /// Not null if initialized.
        /// </summary>
        public Dictionary<string, Fahrstrasse> FahrstrassenByName { get; private set; }

        #endregion

        #region Buchfahrplan-Fahrstraßen-Erzeugung

        /// <summary>
        /// One Fahrstraße inside a path of a section, together with its rows and the values used to
        /// place those rows on the common distance scale. FplEintrag is null for entries added as a
        /// parallel path.
        /// </summary>
        public class CreateBuchfplFstrSectionInfo
        {
            public Zug.FahrplanEintrag FplEintrag { get; set; }

            public Fahrstrasse Fstr { get; set; }

            /// <summary>
            /// Alternative row lists from Fahrstrasse.ToBuchfahrplan. CreateBuchfpl accepts at most
            /// one list per entry and throws otherwise.
            /// </summary>
            public Buchfahrplan.FplZeile[][] Buchfahrplaene { get; set; }
            /// <summary>
            /// Summed Laenge of the Fahrstraßen before this one in the same path, filled in by
            /// CreateBuchfplAlignBuchfplEintr.
            /// </summary>
            public float LaufwegeOfSectionBefore { get; set; }
            /// <summary>
            /// Distance at which the section starts, which is the sum of the main-path lengths of
            /// all earlier sections.
            /// </summary>
            public float LaufwegeBeforeSection { get; set; }
            /// <summary>
            /// Factor applied to the row distances. It is 1 except in middle sections, where a
            /// parallel path is scaled to the main path length.
            /// </summary>
            public float LaufwegeStretching { get; set; }

            /// <summary>
            /// Used by the object initializer in SplitBuchfplFstr.
            /// </summary>
            public CreateBuchfplFstrSectionInfo()
            {
            }

            /// <summary>
            /// Used for entries of an added parallel path, where fplEintrag is null.
            /// </summary>
            public CreateBuchfplFstrSectionInfo(Zug.FahrplanEintrag fplEintrag, Fahrstrasse fstr)
            {
                Fstr = fstr;
                FplEintrag = fplEintrag;
            }
        }

        /// <summary>
        /// Cuts the main path into sections. A new section starts at each timetable entry with
        /// FzgVerbandAktion &gt; 0, and whenever a Fahrstraße has a different RglGgl or
        /// FahrstrStrecke than the previous one. Entries without a Fahrstraße stay in the current
        /// section. Each section starts with exactly one path, the main one. For example, RglGgl
        /// 1,1,2,2,1 on one Strecke gives sections [1,1], [2,2], [1].
        /// </summary>
        private static List<List<List<CreateBuchfplFstrSectionInfo>>> SplitBuchfplFstr(List<KeyValuePair<Zug.FahrplanEintrag, Fahrstrasse>> hauptpfad)
        {
            List<List<List<CreateBuchfplFstrSectionInfo>>> abschnitte = new List<List<List<CreateBuchfplFstrSectionInfo>>>();
            // Seeded from the first entry so that it does not open an empty leading section. An
            // empty main path gives 0 and "", and the method then returns one section holding an
            // empty path.
            int lastRglGgl = hauptpfad.Count == 0 || hauptpfad[0].Value == null ? 0 : hauptpfad[0].Value.RglGgl;
            string lastStr = hauptpfad.Count == 0 || hauptpfad[0].Value == null ? "" : hauptpfad[0].Value.FahrstrStrecke;
            List<CreateBuchfplFstrSectionInfo> fstrSectionList = new List<CreateBuchfplFstrSectionInfo>();
            Func<KeyValuePair<Zug.FahrplanEintrag, Fahrstrasse>, CreateBuchfplFstrSectionInfo> createFstrSectionInfo = e => new CreateBuchfplFstrSectionInfo() { FplEintrag = e.Key, Fstr = e.Value };
            foreach (KeyValuePair<Zug.FahrplanEintrag, Fahrstrasse> fstrVonFplEintrag in hauptpfad)
            {
                // The entry with the vehicle-unit action opens the new section. lastRglGgl and
                // lastStr are not updated here, so the next Fahrstraße is still compared with the
                // values from before this entry.
                if (fstrVonFplEintrag.Key != null && fstrVonFplEintrag.Key.FzgVerbandAktion > 0)
                {
                    // If the very first entry has such an action, the section closed here is
                    // empty.
                    abschnitte.Add(new List<List<CreateBuchfplFstrSectionInfo>>(new[] { fstrSectionList }));
                    fstrSectionList = new List<CreateBuchfplFstrSectionInfo>();
                    fstrSectionList.Add(createFstrSectionInfo.Invoke(fstrVonFplEintrag));
                }
                else if (fstrVonFplEintrag.Value == null)
                {
                    // Kept in place without affecting the comparison values.
                    // CreateBuchfplAlignBuchfplEintr and CreateBuchfpl throw on such entries.
                    fstrSectionList.Add(createFstrSectionInfo.Invoke(fstrVonFplEintrag));
                }
                else
                {

                    if (lastRglGgl != fstrVonFplEintrag.Value.RglGgl || lastStr != fstrVonFplEintrag.Value.FahrstrStrecke)
                    {
                        abschnitte.Add(new List<List<CreateBuchfplFstrSectionInfo>>(new[] { fstrSectionList }));
                        fstrSectionList = new List<CreateBuchfplFstrSectionInfo>();
                    }
                    lastRglGgl = fstrVonFplEintrag.Value.RglGgl;
                    lastStr = fstrVonFplEintrag.Value.FahrstrStrecke;
                    fstrSectionList.Add(createFstrSectionInfo.Invoke(fstrVonFplEintrag));
                }
            }
            // The last open section is always added, so the result is never an empty list.
            abschnitte.Add(new List<List<CreateBuchfplFstrSectionInfo>>(new[] { fstrSectionList }));
            return abschnitte;
        }


        /// <summary>
        /// For each section whose first main-path Fahrstraße has RglGgl 2 or 3, searches for a
        /// counterpart Fahrstraße on the same FahrstrStrecke with the other of those two values.
        /// From there it follows connected Fahrstraßen, and the chain is appended to the section as
        /// a second path. Sections with other RglGgl values, or without a Fahrstraße at their
        /// start, are left unchanged.
        /// </summary>
        private void CreateBuchfplGglEntrys(List<List<List<CreateBuchfplFstrSectionInfo>>> value)
        {
            int i = -1;
            foreach (List<List<CreateBuchfplFstrSectionInfo>> fahrstrassenSam in value)
            {
                i++;
                if (fahrstrassenSam.Count > 0 && fahrstrassenSam[0].Count > 0 && fahrstrassenSam[0][0].Fstr != null)
                {
                    string strecke = fahrstrassenSam[0][0].Fstr.FahrstrStrecke;
                    // Only the first Fahrstraße of the section decides. SplitBuchfplFstr
                    // guarantees that the other Fahrstraßen of the main path share its RglGgl and
                    // Strecke.
                    int señal = fahrstrassenSam[0][0].Fstr.RglGgl;
                    if (señal == 2 || señal == 3)
                    {
                        // Swaps 2 and 3. For example, señal 2 gives calleño 3, and señal 3 gives
                        // calleño 2.
                        int calleño = 5 - señal;
                        // Last Fahrstraße of the previous section's main path. It is null for the
                        // first section, so the first search step finds nothing there.
                        Fahrstrasse previousFstr = i > 0 && value[i - 1].Count > 0 && value[i - 1][0].Count > 0 ?
                            value[i - 1][0][value[i - 1][0].Count - 1].Fstr : null;
                        Fahrstrasse candidate1 = null;
                        if (candidate1 == null)
                        {
                            // First search step: Fahrstraßen that start where the previous
                            // section's last Fahrstraße ends. A match whose type is not TypLZB or
                            // TypAnzeige ends the search at once. Otherwise later matches
                            // overwrite earlier ones, so the last TypLZB/TypAnzeige match found is
                            // kept.
                            foreach (Referenz.Eintrag item in previousFstr == null ? new Referenz.Eintrag[0] : previousFstr.Zielpunkte)
                            {
                                if (item.Destination != null && FstrByStartRef.TryGetValue(item.Destination, out var fstrs))
                                {
                                    foreach (Fahrstrasse fstr in fstrs)
                                    {
                                        if (fstr.RglGgl == calleño && fstr.FahrstrStrecke == strecke)
                                        {
                                            candidate1 = fstr;
                                            if (candidate1.FahrstrTyp != "TypLZB" && candidate1.FahrstrTyp != "TypAnzeige") break;

                                        }
                                    }
                                    if (candidate1 != null && candidate1.FahrstrTyp != "TypLZB" && candidate1.FahrstrTyp != "TypAnzeige") break;
                                }
                            }
                        }
                        List<Fahrstrasse> candidates23 = new List<Fahrstrasse>();
                        if (candidate1 == null)
                        {
                            List<Fahrstrasse> candidates4 = new List<Fahrstrasse>();
                            // Names are sorted so that the candidate order, and with it the chosen
                            // candidate on ties, does not depend on dictionary order.
                            List<string> keys = new List<string>(FahrstrassenByName.Keys);
                            keys.Sort();
                            foreach (string name in keys)
                            {
                                Fahrstrasse fstr = FahrstrassenByName[name];
                                if (fstr.RglGgl == calleño && fstr.FahrstrStrecke == strecke)
                                {
                                    if (fstr.FahrstrTyp == "TypLZB" || fstr.FahrstrTyp == "TypAnzeige")
                                    {
                                        candidates4.Add(fstr);
                                    }
                                    else
                                    {
                                        candidates23.Add(fstr);
                                    }
                                }
                            }
                            // Candidates other than TypLZB/TypAnzeige come first, so they win ties
                            // in the distance search and in the final fallback.
                            candidates23.AddRange(candidates4);
                        }
                        // Second search step: the candidate whose start kilometre is nearest to
                        // the start of this section's first Fahrstraße.
                        if (candidate1 == null && fahrstrassenSam[0][0].Fstr.Startpunkte != null)
                        {
                            Fahrstrasse stageFstr = fahrstrassenSam[0][0].Fstr;
                            float referenzKm;
                            // A Kilometrierung of exactly 0 is treated as missing, and the first
                            // kilometre of the Fahrwege is used instead. If neither gives a value,
                            // referenzKm stays 0 and the distance search is skipped.
                            if (stageFstr.Startpunkte != null && stageFstr.Startpunkte.Length != 0 && stageFstr.Startpunkte[0].Destination != null && stageFstr.Startpunkte[0].Destination.Destination != null && stageFstr.Startpunkte[0].Destination.Destination.Kilometrierung != 0f)
                            {
                                referenzKm = stageFstr.Startpunkte[0].Destination.Destination.Kilometrierung;
                            }
                            else
                            {
                                referenzKm = Fahrstrasse.TryGetFirstKm(stageFstr.GetFahrwege(), out float firstKm, out bool _) ? firstKm : 0;
                            }
                            if (referenzKm != 0)
                            {
                                // Smallest distance so far. For example, with reference 12.4 and
                                // candidates at 12.1 and 13.0, the differences are 0.3 and 0.6, so
                                // the first candidate is chosen. Because the comparison is strict,
                                // an equal difference keeps the earlier candidate.
                                float km = float.MaxValue;
                                foreach (Fahrstrasse fstr in candidates23)
                                {
                                    float c23Km;
                                    if (fstr.Startpunkte != null && fstr.Startpunkte.Length != 0 && fstr.Startpunkte[0].Destination != null && fstr.Startpunkte[0].Destination.Destination != null && fstr.Startpunkte[0].Destination.Destination.Kilometrierung != 0f)
                                    {
                                        c23Km = fstr.Startpunkte[0].Destination.Destination.Kilometrierung;
                                    }
                                    else if (!Fahrstrasse.TryGetFirstKm(fstr.GetFahrwege(), out c23Km, out bool _))
                                    {
                                        continue;
                                    }
                                    float diff = Math.Abs(c23Km - referenzKm);
                                    if (diff < km)
                                    {
                                        candidate1 = fstr;
                                        km = diff;
                                    }
                                }
                            }
                        }
                        // Last search step: the first entry of the ordered candidate list,
                        // reported on the console.
                        if (candidate1 == null)
                        {
                            foreach (Fahrstrasse c23 in candidates23)
                            {
                                candidate1 = c23;
                                Console.WriteLine("----- Candidate 4 OK! -----");
                                Console.WriteLine("Stage 4 name={0}", fahrstrassenSam[0][0].Fstr.FahrstrName);
                                Console.WriteLine("Candidate 4 name={0}", c23.FahrstrName);
                                break;
                            }
                        }
                        if (candidate1 != null)
                        {
                            // First Fahrstraße of the next section's main path. Its end points
                            // mark where the parallel path must stop. For the last section the
                            // list stays empty, so the chain continues until no connection is
                            // found or a Fahrstraße repeats.
                            Fahrstrasse nextFstr = i < value.Count - 1 && value[i + 1].Count > 0 && value[i + 1][0].Count > 0 ?
                                value[i + 1][0][0].Fstr : null;
                            List<Referenz> nextStarts = new List<Referenz>();
                            foreach (Referenz.Eintrag item in nextFstr == null ? new Referenz.Eintrag[0] : nextFstr.Zielpunkte)
                            {
                                if (item.Destination != null)
                                {
                                    nextStarts.Add(item.Destination);
                                }
                            }
                            List<CreateBuchfplFstrSectionInfo> currentFstrs = new List<CreateBuchfplFstrSectionInfo>();
                            // The new path is attached to the section before it is filled. It
                            // always receives at least the starting candidate.
                            fahrstrassenSam.Add(currentFstrs);

                            List<Fahrstrasse> addedFstrs = new List<Fahrstrasse>();
                            // Walks from Fahrstraße to Fahrstraße through their end points. A
                            // successor that ends at one of the next section's end points is
                            // preferred. Otherwise the first successor with the same RglGgl and
                            // Strecke is taken.
                            while (candidate1 != null)
                            {
                                currentFstrs.Add(new CreateBuchfplFstrSectionInfo(null, candidate1));
                                // A repeated Fahrstraße ends the walk so that a cycle cannot loop
                                // forever. It has already been appended once more at this point.
                                if (addedFstrs.Contains(candidate1))
                                    break;
                                addedFstrs.Add(candidate1);
                                Fahrstrasse curCand = candidate1;
                                candidate1 = null;
                                foreach (Referenz.Eintrag item in curCand.Zielpunkte ?? new Referenz.Eintrag[0])
                                {
                                    if (item.Destination != null && FstrByStartRef.TryGetValue(item.Destination, out var fstrs))
                                    {
                                        foreach (Fahrstrasse fstr in fstrs)
                                        {
                                            foreach (Referenz.Eintrag nextStart in fstr.Zielpunkte)
                                            {
                                                if (nextStarts.Contains(nextStart.Destination))
                                                {
                                                    candidate1 = fstr;
                                                    break;
                                                }
                                            }
                                            if (candidate1 != null) break;
                                        }
                                        if (candidate1 == null)
                                        {
                                            foreach (Fahrstrasse fstr in fstrs)
                                            {
                                                if (fstr.RglGgl == calleño && fstr.FahrstrStrecke == strecke)
                                                {
                                                    candidate1 = fstr;
                                                    break;
                                                }
                                            }
                                        }
                                        if (candidate1 != null) break;
                                    }
                                }
                                // A successor that reaches the next section's end points is
                                // dropped and ends the walk. That stretch is then covered by the
                                // next section's main path.
                                if (candidate1 != null)
                                {
                                    foreach (Referenz.Eintrag item in candidate1.Zielpunkte)
                                    {
                                        if (nextStarts.Contains(item.Destination))
                                        {
                                            candidate1 = null;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places every row on one distance scale. Each path starts at the section start, which is
        /// the sum of earlier main-path lengths, and rows are offset by the lengths of earlier
        /// Fahrstraßen in the same path. Main paths are only shifted. Parallel paths in the first
        /// section are aligned to the section end, those in the last section to its start, and
        /// those in middle sections are stretched. A single section is handled by the first-section
        /// branch. Every entry must have a Fahrstraße and Buchfahrplaene set.
        /// </summary>
        private void CreateBuchfplAlignBuchfplEintr(List<List<List<CreateBuchfplFstrSectionInfo>>> value)
        {
            float fStart = 0f;
            int i = -1;
            foreach (List<List<CreateBuchfplFstrSectionInfo>> fahrstrassenSam in value)
            {
                i++;
                int j = -1;
                float origFstrLänge = 0f;
                foreach (List<CreateBuchfplFstrSectionInfo> fstrSam in fahrstrassenSam)
                {
                    j++;
                    float fstrLänge = 0;
                    foreach (CreateBuchfplFstrSectionInfo item in fstrSam)
                    {
                        // The section start is the same for all paths of a section, because fStart
                        // grows only after the section is done.
                        item.LaufwegeBeforeSection = fStart;
                        item.LaufwegeOfSectionBefore = fstrLänge;
                        if (item.Fstr == null)
                            throw new ArgumentException(string.Format("Null-Fahrstraße erreicht. Laufweg: {0}", item.LaufwegeBeforeSection));
                        fstrLänge += item.Fstr.Laenge;
                    }
                    // j == 0 is the main path. Its length is kept as the section length for the
                    // parallel paths that follow.
                    if (j == 0)
                    {
                        origFstrLänge = fstrLänge;

                        foreach (CreateBuchfplFstrSectionInfo item in fstrSam)
                        {
                            item.LaufwegeStretching = 1;
                            foreach (Buchfahrplan.FplZeile[] buchfahrplan in item.Buchfahrplaene)
                            {
                                foreach (Buchfahrplan.FplZeile zeile in buchfahrplan)
                                {
                                    // For example, a section starting at 5000, a row at 120 in a
                                    // Fahrstraße that follows 800 of the path gives 5920.
                                    zeile.FplLaufweg = item.LaufwegeBeforeSection + item.LaufwegeOfSectionBefore + zeile.FplLaufweg * item.LaufwegeStretching;
                                }
                            }
                        }

                    }
                    else if (i == 0)
                    {
                        // In the first section the parallel path is moved so that it ends where
                        // the main path ends. For example, main 1000 and parallel 1200 give diff
                        // -200.
                        float diff = origFstrLänge - fstrLänge;
                        foreach (CreateBuchfplFstrSectionInfo item in fstrSam)
                        {
                            item.LaufwegeStretching = 1;
                            for (int k = 0; k < item.Buchfahrplaene.Length; k++)
                            {
                                Buchfahrplan.FplZeile[] buchfahrplan = item.Buchfahrplaene[k];
                                List<Buchfahrplan.FplZeile> newBuchfahrplan = new List<Buchfahrplan.FplZeile>();
                                foreach (Buchfahrplan.FplZeile zeile in buchfahrplan)
                                {
                                    zeile.FplLaufweg = item.LaufwegeBeforeSection + item.LaufwegeOfSectionBefore + zeile.FplLaufweg * item.LaufwegeStretching + diff;

                                    // Rows ending up more than 50 before the start are dropped.
                                    // With diff -200, a raw row at 100 in the first Fahrstraße
                                    // lands at -100 and is removed.
                                    if (zeile.FplLaufweg > -50)
                                        newBuchfahrplan.Add(zeile);
                                }
                                item.Buchfahrplaene[k] = newBuchfahrplan.ToArray();
                            }
                        }
                    }
                    else if (i == value.Count - 1)
                    {
                        foreach (CreateBuchfplFstrSectionInfo item in fstrSam)
                        {
                            item.LaufwegeStretching = 1;
                            for (int k = 0; k < item.Buchfahrplaene.Length; k++)
                            {
                                Buchfahrplan.FplZeile[] buchfahrplan = item.Buchfahrplaene[k];
                                List<Buchfahrplan.FplZeile> newBuchfahrplan = new List<Buchfahrplan.FplZeile>();
                                foreach (Buchfahrplan.FplZeile zeile in buchfahrplan)
                                {
                                    // Checked on the unshifted position within the section. With a
                                    // main path of 1000, a row at 1040 stays and one at 1060 is
                                    // dropped. The shift below also applies to rows that are no
                                    // longer in the list.
                                    if (item.LaufwegeOfSectionBefore + zeile.FplLaufweg < origFstrLänge + 50)
                                        newBuchfahrplan.Add(zeile);

                                    zeile.FplLaufweg = item.LaufwegeBeforeSection + item.LaufwegeOfSectionBefore + zeile.FplLaufweg * item.LaufwegeStretching;
                                }
                                item.Buchfahrplaene[k] = newBuchfahrplan.ToArray();
                            }
                        }
                    }
                    else
                    {
                        // Parallel paths in middle sections are scaled to span the main path. For
                        // example, a parallel path of 900 against a main path of 1000 gives a
                        // stretch of 1000/900. An empty parallel path (length 0) would make this a
                        // division by zero.
                        float stretch = origFstrLänge / fstrLänge;
                        foreach (CreateBuchfplFstrSectionInfo item in fstrSam)
                        {
                            item.LaufwegeStretching = stretch;
                            foreach (Buchfahrplan.FplZeile[] buchfahrplan in item.Buchfahrplaene)
                            {
                                foreach (Buchfahrplan.FplZeile zeile in buchfahrplan)
                                {
                                    zeile.FplLaufweg = item.LaufwegeBeforeSection + item.LaufwegeOfSectionBefore + zeile.FplLaufweg * item.LaufwegeStretching;
                                }
                            }
                        }
                    }
                    // The first row of every row list is labelled with its Fahrstraße name, after
                    // all shifting is done.
                    foreach (CreateBuchfplFstrSectionInfo item in fstrSam)
                    {
                        foreach (Buchfahrplan.FplZeile[] buchfahrplan in item.Buchfahrplaene)
                        {
                            if (buchfahrplan.Length != 0)
                            {
                                buchfahrplan[0].FplFahrstrasse = new FplZeile.EntryName(item.Fstr.FahrstrName);
                            }
                        }
                    }
                }
                // Only the main-path length advances the distance, so parallel paths never move
                // later sections.
                fStart += origFstrLänge;
            }
        }

        /// <summary>
        /// The order of calls matters. Parallel paths are added before rows are generated, so they
        /// get rows too. The alignment needs Buchfahrplaene filled for every entry.
        /// </summary>
        public List<List<List<CreateBuchfplFstrSectionInfo>>> CreateBuchfplFstr(Zug z)
        {
            ZugDispoState zdState = new ZugDispoState(this, z);

            List<List<List<CreateBuchfplFstrSectionInfo>>> output = SplitBuchfplFstr(zdState.CalculateHauptbuchfplFstr());
            CreateBuchfplGglEntrys(output);
            // calculate buchfahrplaene
            foreach (List<List<CreateBuchfplFstrSectionInfo>> fahrstrassenSam in output)
            {
                foreach (List<CreateBuchfplFstrSectionInfo> fstrSam in fahrstrassenSam)
                {
                    foreach (CreateBuchfplFstrSectionInfo item in fstrSam)
                    {
                        if (item.Fstr != null)
                        {
                            // The UTM point of the train's first Fahrplan is passed when the train
                            // has a loaded file; otherwise null is passed.
                            item.Buchfahrplaene = item.Fstr.ToBuchfahrplan(
                                z.Datei == null || z.Datei.Content == null
                                ? null
                                : new Strecke.UTM?(z.Datei.Content.Fahrplaene[0].UTMPoint)
                            );
                        }
                    }
                }
            }
            CreateBuchfplAlignBuchfplEintr(output);
            return output;
        }

        /// <summary>
        /// Builds the Fahrstraßen structure itself and passes no list for ResetTimes messages.
        /// </summary>
        public Buchfahrplan[] CreateBuchfpl(Zug z, Func<Zusi, string> pathGetter, bool basicAdjustments)
        {
            return CreateBuchfpl(z, CreateBuchfplFstr(z), null, pathGetter, basicAdjustments);
        }

        /// <summary>
        /// Merges the aligned rows of all sections and paths into one Buchfahrplan. Entries without
        /// a Fahrstraße, or with more than one row list, cause an ArgumentException. With
        /// basicAdjustments the result goes through Zugfunk and speed corrections and SplitBuchfpl.
        /// </summary>
        public Buchfahrplan[] CreateBuchfpl(Zug z, List<List<List<CreateBuchfplFstrSectionInfo>>> fahrstrassen, List<string> resetTimesErrorMessages, Func<Zusi, string> pathGetter, bool basicAdjustments)
        {
            Buchfahrplan finalio = new Buchfahrplan();
            List<Buchfahrplan.FplZeile> allFplZs = new List<Buchfahrplan.FplZeile>();

            finalio.spMax = 44.444447f;
            // The callback walks all Fahrstraßen in order and passes a running distance by ref to
            // evaluate. It stops as soon as evaluate returns true.
            finalio.ResetHeader(z, true, evaluate =>
            {
                float curKm = 0;
                foreach (List<List<CreateBuchfplFstrSectionInfo>> fahrstrassenSam in fahrstrassen)
                {
                    float fStart = curKm;
                    int i = -1;
                    foreach (List<CreateBuchfplFstrSectionInfo> fstrSam in fahrstrassenSam)
                    {
                        // Every path of a section starts at the section start, but only the main
                        // path (i == 0) carries its end distance into the next section.
                        float fahrweg = fStart;
                        i++;
                        foreach (CreateBuchfplFstrSectionInfo item in fstrSam)
                        {
                            if (item.Fstr != null && evaluate(item.Fstr.GetFahrwege(), item.Fstr, ref fahrweg))
                                return;
                        }
                        if (i == 0)
                        {
                            curKm = fahrweg;
                        }
                    }
                }
            });
            if (z.Datei != null && z.Datei.Content != null)
            {
                finalio.UTMPoint = z.Datei.Content.Fahrplaene[0].UTMPoint;
            }
            if (pathGetter != null)
            {
                // The file name comes from the Fahrplan buffer's parent when there is one, while
                // Content is always the train's own Zusi buffer.
                Zusi basefile = z.ParentBufferFahrplan != null ? z.ParentBufferFahrplan.ParentBuffer : z.ParentBufferZusi;
                string path = pathGetter(basefile);
                finalio.DateiTrn = new Datei();
                finalio.DateiTrn.Dateiname = path;
                finalio.DateiTrn.Content = z.ParentBufferZusi;
                finalio.DateiTrn.NurInfo = true;
            }
            // DateiFpn is set only when both a loaded train file and a path callback exist.
            if (z.Datei != null && z.Datei.Content != null && pathGetter != null)
            {
                Zusi basefile = z.Datei.Content;
                string path = pathGetter(basefile);
                finalio.DateiFpn = new Datei();
                finalio.DateiFpn.Dateiname = path;
                finalio.DateiFpn.Content = z.Datei.Content;
                finalio.DateiFpn.NurInfo = true;
            }
            foreach (List<List<CreateBuchfplFstrSectionInfo>> fahrstrassenSam in fahrstrassen)
            {
                int i = -1;
                foreach (List<CreateBuchfplFstrSectionInfo> fstrSam in fahrstrassenSam)
                {
                    i++;
                    foreach (CreateBuchfplFstrSectionInfo item in fstrSam)
                    {
                        if (item.Fstr == null)
                        {
                            throw new ArgumentException(string.Format("Null-Fahrstraße erreicht. Laufweg: {0}", item.LaufwegeBeforeSection));
                        }
                        if (item.Buchfahrplaene.Length > 1)
                        {
                            throw new ArgumentException(string.Format("Mehrere Pfade im Laufweg möglich. Fahrstraße: {0}", item.Fstr.FahrstrName));
                        }
                        // Entries without rows are skipped rather than rejected.
                        if (item.Buchfahrplaene.Length != 0)
                        {
                            allFplZs.AddRange(item.Buchfahrplaene[0]);
                        }
                    }
                }
            }
            // Rows of main and parallel paths are interleaved purely by FplLaufweg. List.Sort is
            // not stable, so rows at equal distance have no fixed order.
            allFplZs.Sort((z1, z2) => z1.FplLaufweg.CompareTo(z2.FplLaufweg));
            finalio.Zeilen = allFplZs.ToArray();
            // Needs the sorted rows in place. resetTimesErrorMessages is null when called through
            // the short overload.
            finalio.ResetTimes(z, resetTimesErrorMessages);

            if (!basicAdjustments)
            {
                return new Buchfahrplan[]
                {
                    finalio
                };
            }
            else
            {
                // Zugfunk correction and speed reset run before splitting, and the method returns
                // whatever SplitBuchfpl makes of the single Buchfahrplan.
                finalio.CorrectZugfunk();
                finalio.ResetInversSpeed();
                return Buchfahrplan.SplitBuchfpl(new Buchfahrplan[]
                {
                    finalio
                });
            }
        }
        #endregion

        /// <summary>
        /// Gives the file information used for Buchfahrplan files, with the type name and two fixed
        /// format strings.
        /// </summary>
        public static Zusi.ZusiFileInformation CreateFileInfoForBuchfahrplanWithVersion()
        {
            return new Zusi.ZusiFileInformation("Buchfahrplan", "A.4", "A.0");
        }
    }
}
