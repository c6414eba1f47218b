/*
 * Collects a train's candidate next routes and orders them by the timetable's preferred targets.
 * The constructor fills NextFstr from routes starting at the next signal, or, when searching the
 * opposite direction, by walking track elements until routes ending or starting there turn up.
 * UpdateNextFstrSorted groups those candidates by target, optionally shuffles targets and routes
 * using random values stored on the train, and rebuilds NextFstrSorted.
 */
using System;
using System.Collections.Generic;
using static ZusiCLIProject.FileLibrary.Zusi3.ZusiSt3.Strecke;
using static ZusiCLIProject.FileLibrary.Zusi3.ZusiSt3.Strecke.Fahrstrasse;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiFdl;

public class ZugMultipleFstrForecast
{
	public ZugMultipleFstrForecast(ZugDispoState zug, Referenz nextSignalRef): this(zug, nextSignalRef, false)
	{ }

	public ZugMultipleFstrForecast(ZugDispoState zug, Referenz nextSignalRef, bool searchOpposite)
	{
		Zug = zug;
		NextSignalRef = nextSignalRef;

		if (searchOpposite)
		{
			NextFstr = new();

			ElementInfo itr = null;
			// Without a ParentBuffer the walk starts from null and ends at once, leaving NextFstr
			// empty.
			if (nextSignalRef.Destination is { ParentBuffer: not null })
			{
				itr = nextSignalRef.Destination.GegenrichtungBuffer;
			}

			Action<ElementInfo> observe = null;
			// observe follows single successors for at most TotalStrElemente steps and stops at a
			// dead end or at the first element yielding routes. At a fork it recurses into every
			// non-null branch, each with its own step budget.
			observe = itr0 =>
			{
				itr = itr0;
				for (int i = 0; i < Fdl.TotalStrElemente; i++)
				{
					if (itr == null || itr.NachfolgerBuffer == null || itr.NachfolgerBuffer.Length == 0)
					{
						itr = null;
						return;
					}

					if (itr.NachfolgerBuffer.Length == 1)
					{
						if (CheckAndAddElementIsZiel(itr.NachfolgerBuffer[0]))
							break;
						
						itr = itr.NachfolgerBuffer[0];
					}
					else
					{
						List<ElementInfo> filteredBuffer = new List<ElementInfo>(itr.NachfolgerBuffer);
						filteredBuffer.RemoveAll(el => el == null);
						
						if (filteredBuffer.Count == 0)
						{
							itr = null;
							return;
						}

						if (filteredBuffer.Count == 1)
						{
							if (CheckAndAddElementIsZiel(filteredBuffer[0]))
								break;
						
							itr = filteredBuffer[0];
						}
						else
						{
							foreach (ElementInfo itr2 in filteredBuffer)
							{
								observe(itr2);
							}

							return;
						}
					}
				}
			};
			observe(itr);
		}
		else
		{
			// In this branch NextFstr is the list stored in FstrByStartRef itself, so changing
			// NextFstr would change that lookup too.
			Fahrstrasse z = null;
			// Am Anfang kein NextSignalRef
			if (nextSignalRef == null && Zug.ActiveTeilfahrstrassen.Count == 0)
				if (Fdl.FahrstrassenByName.TryGetValue(Zug.Zug.FahrstrName, out z))
					NextFstr = new List<Fahrstrasse>(new Fahrstrasse[]{z});
				else
					NextFstr = new();
			else
				if (Fdl.FstrByStartRef.TryGetValue(nextSignalRef, out List<Fahrstrasse> fstrs))
					NextFstr = fstrs;
				else
					NextFstr = new();
		}

		NextFstrSorted = new();
	}

	/// <summary>
	/// Routes ending at any reference of the element win; routes starting there are added only if
	/// none end there.
	/// </summary>
	private bool CheckAndAddElementIsZiel(ElementInfo element)
	{
		if (element == null || element.Referenzen == null)
			return false;

		bool foundZiel = false;
		foreach (Referenz r in element.Referenzen)
		{
			if (Fdl.FstrByZielRef.TryGetValue(r, out List<Fahrstrasse> fstrs))
			{
				if (fstrs != null && fstrs.Count > 0)
				{
					foundZiel = true;
					NextFstr.AddRange(fstrs);
				}
			}
		}

		if (foundZiel)
			return foundZiel;
			
		foreach (Referenz r in element.Referenzen)
		{
			if (Fdl.FstrByStartRef.TryGetValue(r, out List<Fahrstrasse> fstrs))
			{
				if (fstrs != null && fstrs.Count > 0)
				{
					foundZiel = true;
					NextFstr.AddRange(fstrs);
				}
			}
		}

		return foundZiel;
	}

	public ZugDispoState Zug { get; private set; }

	public ZusiFdl2 Fdl => Zug.Fdl;

	public Referenz NextSignalRef { get; private set; }

	public List<Fahrstrasse> NextFstr { get; private set; }

	public bool PreviousFstrWasPrefered => Zug.CurrentTarget.PreviousFstrWasPrefered;

	public List<Fahrstrasse> NextFstrSorted { get; private set; }

	public int NextEintragIndex => Zug.CurrentTarget.NextEintragIndex;

	/// <summary>
	/// Yields an empty array when the train, its entries or the index are missing.
	/// </summary>
	public Signalziel[] NextEintragAsZielUnsorted => (Zug.Zug == null || Zug.Zug.Eintraege == null || Zug.Zug.Eintraege.Length <= NextEintragIndex ? null : Zug.Zug.Eintraege[NextEintragIndex].EintraegeAlsZiel) ?? new Signalziel[0];
	
	// Random attributes
	public int NextEintragRandomWert => Zug.NextEintragRandomWert;
	public int NextFstrRandomWert => Zug.NextFstrRandomWert;

	public float ZugFahrzielZufall => Zug.Fdl.ZugFahrzielZufall;
	public float ZugFahrwegsucheZufall => Zug.Fdl.ZugFahrwegsucheZufall;

	/// <summary>
	/// Example: a stored value of 214748364 gives about 0.1, so targets are shuffled whenever
	/// ZugFahrzielZufall is at least that.
	/// </summary>
	public bool NextEintragIsRandomized => NextEintragRandomWert / (double)Int32.MaxValue <= ZugFahrzielZufall;
	public bool NextFstrIsRandomized => NextFstrRandomWert / (double)Int32.MaxValue <= ZugFahrwegsucheZufall;

	private Random CreateNextEintragRng()
	{
		Random r = new(ZugDispoState.IncrementRandom(NextEintragRandomWert));
		return r;
	}

	private Random CreateNextFstrRng()
	{
		Random r = new(ZugDispoState.IncrementRandom(NextFstrRandomWert));
		return r;
	}

	public void UpdateNextFstrSorted()
	{
		#region Signalziele (Eintrag) sortieren
		NextFstrSorted.Clear();
		
		var eintrag = NextEintragAsZielUnsorted;
		
		// Targets are shuffled by sorting random keys in ascending order. The order is written
		// back into eintrag, which is the entry's own array when present, so it persists there.
		if (NextEintragIsRandomized)
		{
			Console.WriteLine("NextEintragIsRandomized = true");
			
			Random r = CreateNextEintragRng();
			List<KeyValuePair<float,Signalziel>> sortAid = new();
		
			foreach (var el in eintrag)
			{
				float x = (float)(r.Next() / (double)Int32.MaxValue);
				sortAid.Add(new(x, el));
			}
		
			sortAid.Sort((z1, z2) => z1.Key.CompareTo(z2.Key));

			for (int i = 0; i < eintrag.Length; i++)
			{
				eintrag[i] = sortAid[i].Value;
			}
		}
		#endregion

		#region Fstr sortieren		
		// Arr slice to avoid arbitrary behavior; when setting item to null, it should always be no issue to instantly move to the next element index after first iteration
		Fahrstrasse[] nextFstrSlice = NextFstr.ToArray();

		// With preferred or shuffled targets, each target forms one group, in order; otherwise one
		// pass with a placeholder matches against all targets together. Matches are nulled in the
		// copy, so a slot joins at most one group. Routes matching no target, or all routes when
		// there are no targets, stay out of NextFstrSorted. Example: targets A, B and routes R1 to
		// A, R2 to B, R3 to neither give R1, R2.
		foreach (var el in PreviousFstrWasPrefered || NextEintragIsRandomized ? eintrag : new Signalziel[1])
		{
			List<Fahrstrasse> buffer = new List<Fahrstrasse>();

			for (int i = 0; i < nextFstrSlice.Length; i++)
			{
				if (nextFstrSlice[i] != null)
				{
					bool contains = false;
					foreach (var el2 in !(PreviousFstrWasPrefered || NextEintragIsRandomized) ? eintrag : new[] {el})
					{
						if (Fdl.FstrByLongSigZielRef.TryGetValue(el2, out var preferSigZielFstrList))
						{
							contains = contains || preferSigZielFstrList.Contains(nextFstrSlice[i]);
						}
					}
						
					if (contains)
					{
						buffer.Add(nextFstrSlice[i]);
						nextFstrSlice[i] = null;
					}
				}
			}
			
			// Each group is shuffled on its own; with AnzeigefstrSecondary, TypLZB and TypAnzeige
			// routes sort behind the others regardless of key. Unshuffled groups keep NextFstr
			// order.
			if (NextFstrIsRandomized)
			{
				Random r = CreateNextFstrRng();
				List<KeyValuePair<float,Fahrstrasse>> sortAid = new();
		
				foreach (var el2 in buffer)
				{
					float x = (float)(r.Next() / (double)Int32.MaxValue);
					sortAid.Add(new(x, el2));
				}
		
				sortAid.Sort((i1, i2) =>
				{
					if (i2.Value.FahrstrTyp is not ("TypLZB" or "TypAnzeige") && Fdl.AnzeigefstrSecondary && i1.Value.FahrstrTyp is "TypLZB" or "TypAnzeige")
						return 1;
					
					if (i1.Value.FahrstrTyp is not ("TypLZB" or "TypAnzeige") && Fdl.AnzeigefstrSecondary && i2.Value.FahrstrTyp is "TypLZB" or "TypAnzeige")
						return -1;
					
					return i1.Key.CompareTo(i2.Key);
				});

				for (int i = 0; i < buffer.Count; i++)
				{
					buffer[i] = sortAid[i].Value;
				}
			}
			
			NextFstrSorted.AddRange(buffer);
		}
		#endregion
	}
}
