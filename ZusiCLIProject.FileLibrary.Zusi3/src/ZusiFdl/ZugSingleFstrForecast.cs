/*
 * Decides for one train whether its next candidate routes can be set and whether they should be
 * requested yet, based on distance and priority. The nested buffer caches the check of a route
 * against the shared register table, tied to two counters on Fdl.State. CalculateDeadlock
 * repeatedly removes trains that can still move, working on a copy of the finite registers, and
 * returns those left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Strecke = ZusiCLIProject.FileLibrary.Zusi3.ZusiSt3.Strecke;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiFdl;

public class ZugSingleFstrForecast
{
	public ZugSingleFstrForecast(ZugDispoState zug)
	{
		Zug = zug;
	}
	
	public ZugDispoState Zug { get; private set; }

	public ZusiFdl2 Fdl => Zug.Fdl;

	public Dictionary<KeyValuePair<Strecke, int>, int> RefTable => Fdl.State.RefTable;

	public Dictionary<KeyValuePair<Strecke, int>, int> RefFiniteRegisters => Fdl.State.RefFiniteRegisters;

	public int EinstellbarValidOccupy
	{
		get => Fdl.State.EinstellbarValidOccupy;
		set => Fdl.State.EinstellbarValidOccupy = value;
	}

	public int EinstellbarValidFree
	{
		get => Fdl.State.EinstellbarValidFree;
		set => Fdl.State.EinstellbarValidFree = value;
	}
	
	public List<Strecke.Fahrstrasse> NextFstrSorted => Zug.NextFstrSorted;

	public float DistanceToNextFstr => Zug.DistanceToNextFstr;

	public float PriorityDefault => Zug.Zug.Prio;

	public float PriorityOverride => Zug.PriorityOverride;

	/// <summary>
	/// An override of NaN or 0 falls back to the train's own priority.
	/// </summary>
	public float PriorityFirstFstr => float.IsNaN(PriorityOverride) || PriorityOverride == 0 ? PriorityDefault : PriorityOverride;

	/// <summary>
	/// Example: 1000 stays 1000, 3000 becomes 2000, and 1800 would give 1200, so it is raised to
	/// 1500.
	/// </summary>
	public float PriorityAllFstr => PriorityFirstFstr < 1500 ? PriorityFirstFstr : Math.Max(1500, PriorityFirstFstr / 3 * 2);

	public bool NextIstSbk => NextFstrSorted.Count > 0 && (NextFstrSorted[0].FahrstrName ?? "").StartsWith("Sbk ");

	/// <summary>
	/// The priority acts as a distance limit: a route is requested once the distance falls below
	/// it, and routes whose name starts with "Sbk " are always requested.
	/// </summary>
	public bool AnforderungFirstFstr => NextIstSbk || DistanceToNextFstr < PriorityFirstFstr;
	public bool AnforderungAllFstr => DistanceToNextFstr < PriorityAllFstr;

	/// <summary>
	/// Liefert, ob es zu den gegebenen Registern noch nach-/nebenliegende Fstr gibt, die eigestellt werden können.
	/// </summary>
	public bool IsAnyFstrEinstellbar(Dictionary<KeyValuePair<Strecke, int>, int> finiteRegisters)
	{
		// A train with no candidates counts as able to move on.
		if (NextFstrSorted.Count == 0)
			return true;
		
		foreach (Strecke.Fahrstrasse fs in NextFstrSorted)
			if (fs.Check(finiteRegisters))
				return true;
		
		return false;
	}

	// 1 Instance per Fstr in NextFstrSorted
	private class SingleFstrBuffer
	{
		public ZugSingleFstrForecast Parent { get; set; }

		public Strecke.Fahrstrasse Fahrstr { get; set; }
		
		public bool IsFirstFstr { get; set; }
		
		private bool EinstellbarB;
		private int EinstellbarCnt;
		private bool deadlockValid;
		
		/// <summary>
		/// The cached result is reused while the counter matching its value is unchanged; changing
		/// EinstellbarValidOccupy or EinstellbarValidFree on the shared state forces a new check.
		/// </summary>
		private bool EinstellbarValid => EinstellbarB ? EinstellbarCnt == Parent.EinstellbarValidOccupy : EinstellbarCnt == Parent.EinstellbarValidFree;
		public bool Einstellbar {
			get
			{
				if (EinstellbarValid)
					return EinstellbarB;
				
				EinstellbarB = Fahrstr.Check(Parent.RefTable);
				if (EinstellbarB)
					EinstellbarCnt = Parent.EinstellbarValidOccupy;
				else
					EinstellbarCnt = Parent.EinstellbarValidFree;

				return EinstellbarB;
			}
		}
		
		public bool Anforderung => IsFirstFstr ? Parent.AnforderungFirstFstr : Parent.AnforderungAllFstr;

		/// <summary>
		/// Works on copies, so the caller's table and list stay unchanged. Freeing a train's finite
		/// registers inside a pass already helps trains checked later in the same pass. The loop
		/// ends when a pass removes nobody, so an empty list returns at once.
		/// </summary>
		public static List<ZugDispoState> CalculateDeadlock(Dictionary<KeyValuePair<Strecke, int>, int> finiteRegisters, List<ZugDispoState> trains)
		{
			Dictionary<KeyValuePair<Strecke, int>, int> fIter = new(finiteRegisters);
			List<ZugDispoState> remainingTrains = new(trains);
			
			// 1. Remove all trains that can move somewhere and have an intact FRB behind them
			// 2. Repeat with assumption of trains removed done in 1.
			// 3. Break loop if no trains to remove anymore
			// 4. Return remaining trains
			while (true)
			{
				List<ZugDispoState> newRemainingTrains = new List<ZugDispoState>(remainingTrains);
				
				foreach (ZugDispoState zds in remainingTrains)
				{
				
					ZugSingleFstrForecast fs = new(zds);
					if (fs.IsAnyFstrEinstellbar(fIter))
					{
						newRemainingTrains.Remove(zds);
						ZugFstrEinstellung.AufloesenFiniteRegisterOnly(zds, fIter);
					}
				}

				if (remainingTrains.Count == newRemainingTrains.Count)
					return remainingTrains;

				remainingTrains = newRemainingTrains;
			}
		}

	}
}
