/*
 * Plans a train's route through the interlocking by walking its timetable entries one route
 * (Fahrstrasse) at a time. ZugNextTargetInfo is a value-type cursor that holds the index of the
 * next timetable entry still to be reached and how many routes were set since the last preferred
 * route. ZugDispoState owns that cursor together with a forecast of candidate routes. Each advance
 * takes the first forecast route, moves the cursor with it, and rebuilds the forecast from where
 * that route ends. A per-train random generator is seeded from the train number and a timetable
 * seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiFdl
{
    public struct ZugNextTargetInfo
    {
        public int NextEintragIndex { get; set; }
        public int NextFstrNumberSinceEintrag { get; set; }
        public bool PreviousFstrWasPrefered { get; set; }

        /// <summary>
        /// Starts at entry 0 and marks the previous route as preferred, then skips any leading
        /// entries that have no Eintraege.
        /// </summary>
        public static ZugNextTargetInfo CreateEmpty(ZugDispoState zug)
        {
            var target = new ZugNextTargetInfo { PreviousFstrWasPrefered = true };
            target.CleanupNextEintragIndex(zug);
            return target;
        }

        /// <summary>
        /// Works on a copy of the train's current cursor and returns the moved copy. The caller
        /// must store it. continueHere becomes the last non-null Destination among the route's
        /// Zielpunkte, or null if it has none.
        /// </summary>
        public static ZugNextTargetInfo Advance(ZugDispoState zug, Strecke.Fahrstrasse fstr, out Strecke.Referenz continueHere)
        {
            var target = zug.CurrentTarget;
            var eintrag = zug.Zug != null && zug.Zug.Eintraege != null && zug.Zug.Eintraege.Length > zug.CurrentTarget.NextEintragIndex ? zug.Zug.Eintraege[zug.CurrentTarget.NextEintragIndex].EintraegeAlsZiel : null;
            eintrag = eintrag ?? new Strecke.Fahrstrasse.Signalziel[] { };
            target.PreviousFstrWasPrefered = false;
            var l = new List<Strecke.Fahrstrasse>();
            // A route counts as preferred only if it is listed under the first target signal of
            // the next entry. If the entry has no target signals, the route is never preferred.
            if (eintrag.Length > 0)
                if (zug.Fdl.FstrByLongSigZielRef.TryGetValue(eintrag[0], out l))
                    target.PreviousFstrWasPrefered = l.Contains(fstr);
            // The counter resets to 0 on a preferred route and grows by one otherwise. For
            // example, after two other routes and then a preferred one, it goes 1, 2, then 0.
            if (!target.PreviousFstrWasPrefered)
                target.NextFstrNumberSinceEintrag++;
            else target.NextFstrNumberSinceEintrag = 0;
            if (ReachesNextEintrag(zug, fstr))
            {
                target.NextEintragIndex++;
            }
            target.CleanupNextEintragIndex(zug);
            continueHere = null;
            foreach (var entry in fstr.Zielpunkte ?? new Strecke.Referenz.Eintrag[0])
                if (entry.Destination != null)
                    continueHere = entry.Destination;
            return target;
        }

        /// <summary>
        /// Returns true as soon as any target signal of any destination of the route appears among
        /// the next entry's target signals. If the train has no further entries, the list is empty
        /// and the result is false.
        /// </summary>
        public static bool ReachesNextEintrag(ZugDispoState zug, Strecke.Fahrstrasse fstr)
        {
            var eintrag = zug.Zug != null && zug.Zug.Eintraege != null && zug.Zug.Eintraege.Length > zug.CurrentTarget.NextEintragIndex ? zug.Zug.Eintraege[zug.CurrentTarget.NextEintragIndex].EintraegeAlsZiel : null;
            eintrag = eintrag ?? new Strecke.Fahrstrasse.Signalziel[] { };
            var list = new List<Strecke.Fahrstrasse.Signalziel>(eintrag);
            foreach (var entry in fstr.Zielpunkte ?? new Strecke.Referenz.Eintrag[0])
                foreach (var signal in entry.Destination?.Destination.Signalziele ?? new Strecke.Fahrstrasse.Signalziel[0])
                    if (list.Contains(signal))
                        return true;
            return false;
        }

        /// <summary>
        /// Mutates the struct in place, so it only has effect on a stored variable, as in
        /// CreateEmpty and Advance. It stops at the first entry that has Eintraege, or at the end
        /// of the array.
        /// </summary>
        public void CleanupNextEintragIndex(ZugDispoState zug)
        {
            while (zug.Zug != null && zug.Zug.Eintraege != null
                && zug.Zug.Eintraege.Length > NextEintragIndex && (zug.Zug.Eintraege[NextEintragIndex].Eintraege == null || zug.Zug.Eintraege[NextEintragIndex].Eintraege.Length == 0))
            {
                NextEintragIndex++;
            }
        }
    }

    public class ZugDispoState
    {
        public ZugNextTargetInfo CurrentTarget { get; private set; }
        public Queue<Strecke.Fahrstrasse> ActiveTeilfahrstrassen { get; private set; }
        public Queue<Strecke.Fahrstrasse> FiniteTeilfahrstrassen { get; private set; }
        public ZusiFdl2 Fdl { get; private set; }
        public Zug Zug { get; private set; }
        public float DistanceToNextFstr { get; set; }
        public float PriorityOverride { get; set; }

        public ZugMultipleFstrForecast FstrForecast { get; private set; }
        public List<Strecke.Fahrstrasse> NextFstrSorted { get => FstrForecast.NextFstrSorted; }

        /// <summary>
        /// Also true when there is no train or no entry array, so loops over Finished end at once
        /// for such states.
        /// </summary>
        public bool Finished
        {
            get
            {
                if (this.Zug != null && this.Zug.Eintraege != null)
                {
                    return this.Zug.Eintraege.Length <= CurrentTarget.NextEintragIndex;
                }
                return true;
            }
        }

        public void AdvanceAsBuchfahrplan()
        {
            AdvanceAsBuchfahrplan(false);
        }

        /// <summary>
        /// NextFstrSorted must not be empty, or indexing [0] throws. The forecast is replaced only
        /// after CurrentTarget has been updated.
        /// </summary>
        public void AdvanceAsBuchfahrplan(bool zugwende)
        {
            CurrentTarget = ZugNextTargetInfo.Advance(this, NextFstrSorted[0], out var fstrDestination);
            FstrForecast = new ZugMultipleFstrForecast(this, fstrDestination, zugwende);
            FstrForecast.UpdateNextFstrSorted();
        }

        /// <summary>
        /// Builds (entry, route) pairs in travel order. The entry is null when the route does not
        /// reach the next timetable entry. A final (null, null) pair means no route could be found
        /// before the timetable ended.
        /// </summary>
        public List<KeyValuePair<Zug.FahrplanEintrag, Strecke.Fahrstrasse>> CalculateHauptbuchfplFstr()
        {
            var result = new List<KeyValuePair<Zug.FahrplanEintrag, Strecke.Fahrstrasse>>();
            while (!Finished)
            {
                if (NextFstrSorted.Count > 0)
                {
                    Strecke.Fahrstrasse fstr = NextFstrSorted[0];
                    var reachesNextEintrag = ZugNextTargetInfo.ReachesNextEintrag(this, fstr);
                    var currentEintrag = reachesNextEintrag ? Zug.Eintraege[this.CurrentTarget.NextEintragIndex] : null;

                    result.Add(new KeyValuePair<Zug.FahrplanEintrag, Strecke.Fahrstrasse>(
                        currentEintrag,
                        fstr));

                    // An entry with a vehicle-group action advances with zugwende set. The
                    // continue skips the plain advance at the end of the loop, so each pass
                    // advances exactly once.
                    if (currentEintrag != null && currentEintrag.FzgVerbandAktion != 0)
                    {
                        AdvanceAsBuchfahrplan(zugwende: true);
                        continue;
                    }
                }
                else
                {
                    result.Add(new KeyValuePair<Zug.FahrplanEintrag, Strecke.Fahrstrasse>(null, null));
                    return result;
                }
                AdvanceAsBuchfahrplan();
            }
            
            return result;
        }


        public ZugDispoState(ZusiFdl2 fdl, Zug zug)
        {
            Fdl = fdl;
            // Zug must be set before CreateEmpty, which reads its entries to skip empty ones.
            this.Zug = zug;
            ActiveTeilfahrstrassen = new Queue<Strecke.Fahrstrasse>();
            FiniteTeilfahrstrassen = new Queue<Strecke.Fahrstrasse>();
            PredictiveBUE = new List<Strecke.Fahrstrasse>();
            NextEintragRandomWert = int.MaxValue;
            NextFstrRandomWert = int.MaxValue;
            CurrentTarget = ZugNextTargetInfo.CreateEmpty(this);
            FstrForecast = new ZugMultipleFstrForecast(this, null);
            FstrForecast.UpdateNextFstrSorted();
        }

        public int ZugRandomWert { get; private set; }
        public Dictionary<Zug.FahrplanEintrag, int> ZugRandomByEintrag { get; private set; }

        /// <summary>
        /// Maps 5 to 6 and wraps int.MaxValue to 0. Because Random.Next() is below int.MaxValue,
        /// each stored entry value lies in 1 to int.MaxValue.
        /// </summary>
        internal static int IncrementRandom(int value)
        {
            if (value == int.MaxValue)
                return 0;
            return value + 1;
        }

        /// <summary>
        /// The train number is hashed char by char rather than with string.GetHashCode, which is
        /// randomized per process in .NET 6, so the same seed gives the same values in every run.
        /// </summary>
        public void InitRandom(int fplSeed)
        {
            int nr = 0;
            // For example, the number "12" gives 49, then 49 * 31 + 50 = 1569, which is then XORed
            // with the seed.
            foreach (char c in Zug.Nummer) nr = unchecked(nr * 31 + c);
            ZugRandomWert = nr ^ fplSeed;
            ZugRandomByEintrag = new Dictionary<Zug.FahrplanEintrag, int>();
            var random = new Random(ZugRandomWert);
            // Draws one value per entry in array order, so the values depend only on the seed and
            // on the order of the entries. A repeated entry object makes Dictionary.Add throw.
            foreach (var eintrag in Zug.Eintraege)
                ZugRandomByEintrag.Add(eintrag, IncrementRandom(random.Next()));
        }

        /// <summary>
        /// InitRandom must have run first, and fe must be one of the train's entries; otherwise the
        /// dictionary lookup fails.
        /// </summary>
        protected void SetRandomNextTarget(Zug.FahrplanEintrag fe)
        {
            CurrentFstrRng = new Random(ZugRandomByEintrag[fe]);
        }
        
        public Random CurrentFstrRng { get; set; }
        public int CurrentFstrStartRandomWert { get; set; }
        /// <summary>
        /// The constructor sets this and NextFstrRandomWert to int.MaxValue.
        /// </summary>
        public int NextEintragRandomWert { get; set; }
        public int NextFstrRandomWert { get; set; }
        public int NextFstrErsatzsignalRandomWert { get; set; }
        public List<Strecke.Fahrstrasse> PredictiveBUE { get; private set; }
    }
}
