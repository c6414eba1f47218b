/*
 * Sets and releases a train's route in the shared signal box state. Setting registers each partial
 * route in the table and finite registers, queues it on the train, and frees finite entries the
 * train has passed. It then times switch changes and then signal changes from their animation
 * durations and hands them to Fdl.State.Schedule in one batch. Releasing clears signals at once,
 * then schedules switches and the table release behind them. Static helpers do only the register
 * bookkeeping on a given table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Strecke = ZusiCLIProject.FileLibrary.Zusi3.ZusiSt3.Strecke;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiFdl;

public class ZugFstrEinstellung
{
	public void FstrEinstellen()
	{
	}

	// Prüfen ob ersatzsignal prüfbar
	public int NextFstrErsatzsignalRandomWert => Zug.NextFstrErsatzsignalRandomWert;

	// Prüfen ob Wahrscheinlichkeit gegeben
	public float ZugErsatzsignalZufall => Zug.Fdl.ZugErsatzsignalZufall;

	// Wahrscheinlichkeit * bsp. 0.99 / 2147483647 < 0.95
	// Somit werden auch Ersatzsignale mit fester Wahrscheinlichkeit gesetzt, auch wenn diese bereits Wert 0 haben
	public bool UseErsatzsignal => NextFstrErsatzsignalRandomWert / (double)Int32.MaxValue <= ZugErsatzsignalZufall;

	public ZugDispoState Zug { get; private set; }

	public ZusiFdl2 Fdl => Zug.Fdl;

	public Strecke.Fahrstrasse Fahrstr { get; set; }

	// Startet den Einstellvorgang der Fahrstrasse
	private void StarteEinstellen()
	{
		foreach (var teilfstr in Fahrstr.Teilfahrstrassen)
		{
			teilfstr.DoRegister(Fdl.State.RefTable, Strecke.Fahrstrasse.FstrLocate.Set);
			teilfstr.DoRegister(Fdl.State.RefFiniteRegisters, Strecke.Fahrstrasse.FstrLocate.Set);

			Zug.ActiveTeilfahrstrassen.Enqueue(teilfstr);
			Zug.FiniteTeilfahrstrassen.Enqueue(teilfstr);
		}

		// Finite Register aufräumen
		var remainingDist = -Zug.Zuglaenge - Fahrstr.GetSignalLengthForHTafel(Zug.Zuglaenge);
		foreach (var f in Zug.FiniteTeilfahrstrassen)
			remainingDist += f.Laenge;

		while (Zug.FiniteTeilfahrstrassen.Count > 0)
		{
			// wenn wir hinter dieser fstr drin sind => nicht löschen
			if (remainingDist < Zug.FiniteTeilfahrstrassen.Peek().Laenge)
				break;

			var x = Zug.FiniteTeilfahrstrassen.Dequeue();
			remainingDist -= x.Laenge;
			
			x.DoRegister(Fdl.State.RefFiniteRegisters, Strecke.Fahrstrasse.FstrLocate.Free);
		}


		// now is both the latest finish time and the start time of the next action, while
		// nowSectionInternal moves on by at most 500 ms per element. Example with three 3 s
		// switches: actions at 0, 3 s and 3.5 s, and now ends at 4 s.
		var now = new TimeSpan(0);
		var nowSectionInternal = now;

		var delayedActions = new Queue<KeyValuePair<TimeSpan, Action>>();

		// Weichen umstellen
		Fahrstr.DoWeiche((w1, stellung) =>
			{
				var dt = Fdl.State.GetCurrentAnimationTimeWeiche(w1, stellung);

				delayedActions.Enqueue(new(now, new(() => Fdl.State.SetWeiche(w1, stellung))));

				var future = nowSectionInternal.Add(dt);
				if (future > now)
					now = future;

				var maxIncrement = new TimeSpan(0, 0, 0, 0, 500);

				if (dt > maxIncrement)
					dt = maxIncrement;

				nowSectionInternal = nowSectionInternal.Add(dt);
			}, Strecke.Fahrstrasse.FstrLocate.Set);

		// Signals start only after every switch animation has finished.
		nowSectionInternal = now;

		// Holds the registers of the train's active partial routes; DoSignal receives membership
		// in it as its register filter.
		var registerIsPartOfTeilfahrstrOfZug = CreateFstrRollup(Zug.ActiveTeilfahrstrassen);

		// weil vorher evtl. To-Do anzeigen nicht angeschaltet werden dürfen
		// Signalbegriffe erst stellen, sobald F-Schicht komplett
		foreach (int i in Enumerable.Range(0, 3))
		{
			Fahrstr.DoSignal((r1, s1, row, col, ersatzsignal) =>
				{
					var dt = Fdl.State.GetCurrentAnimationTimeSignal(r1, s1, row, col, ersatzsignal);

					delayedActions.Enqueue(new(now,
						new(() => Fdl.State.SetSignal(r1, s1, row, col, ersatzsignal))));

					var future = nowSectionInternal.Add(dt);
					if (future > now)
						now = future;

					var maxIncrement = new TimeSpan(0, 0, 0, 0, 500);

					if (dt > maxIncrement)
						dt = maxIncrement;

					nowSectionInternal = nowSectionInternal.Add(dt);
				}, regCheck => registerIsPartOfTeilfahrstrOfZug.ContainsKey(regCheck), Strecke.Fahrstrasse.FstrLocate.Set,
				tp => tp < 6 ? i == 0 : tp == 6 ? i == 2 : i == 1, UseErsatzsignal);

			nowSectionInternal = now;
		}

		Fdl.State.Schedule(delayedActions);
	}

	// Startet den Vorgang des Auflösens
	private void StarteAufloesen()
	{
		var now = new TimeSpan(0);

		var registerIsPartOfTeilfahrstrOfZug = CreateFstrRollup(Zug.ActiveTeilfahrstrassen);


		// Signalbegriffe löschen, weil eine Folgevorstellung diese evtl zurückelegen kann
		Fahrstr.DoSignal((r1, s1, row, col, ersatzsignal) =>
		{
			// Signals are set immediately; now keeps only the longest signal animation so that
			// switches start after it.
			var dt = Fdl.State.GetCurrentAnimationTimeSignal(r1, s1, row, col, ersatzsignal);

			Fdl.State.SetSignal(r1, s1, row, col, ersatzsignal);

			if (dt > now)
				now = dt;
		}, regCheck => registerIsPartOfTeilfahrstrOfZug.ContainsKey(regCheck), Strecke.Fahrstrasse.FstrLocate.Free,
			tp => true, UseErsatzsignal);

		var nowSectionInternal = now;

		var delayedActions = new Queue<KeyValuePair<TimeSpan, Action>>();

		Fahrstr.DoWeiche((w1, stellung) =>
		{
			var dt = Fdl.State.GetCurrentAnimationTimeWeiche(w1, stellung);

			delayedActions.Enqueue(new(now, new(() => Fdl.State.SetWeiche(w1, stellung))));

			var future = nowSectionInternal.Add(dt);
			if (future > now)
				now = future;

			var maxIncrement = new TimeSpan(0, 0, 0, 0, 500);
			
			if (dt > maxIncrement)
				dt = maxIncrement;
			
			nowSectionInternal = nowSectionInternal.Add(dt);
		}, Strecke.Fahrstrasse.FstrLocate.Free);

		nowSectionInternal = now;

		// The table release waits for the last switch, while finite registers are freed at once,
		// both for the whole route.
		delayedActions.Enqueue(new(now, new(() => Fahrstr.DoRegister(Fdl.State.RefTable, Strecke.Fahrstrasse.FstrLocate.Free))));
		
		Fahrstr.DoRegister(Fdl.State.RefFiniteRegisters, Strecke.Fahrstrasse.FstrLocate.Free);
		
		// Each queue is dequeued only when Fahrstr is its front entry.
		if (Zug.ActiveTeilfahrstrassen.Count > 0 && Zug.ActiveTeilfahrstrassen.Peek() == Fahrstr)
			Zug.ActiveTeilfahrstrassen.Dequeue();

		if (Zug.FiniteTeilfahrstrassen.Count > 0 && Zug.FiniteTeilfahrstrassen.Peek() == Fahrstr)
			Zug.FiniteTeilfahrstrassen.Dequeue();

		Fdl.State.Schedule(delayedActions);
	}

	/// <summary>
	/// Sets released signal states immediately for all types, with no switch, timing or register
	/// changes.
	/// </summary>
	private void Haltfall()
	{
		// Fall => Begriff setzen. Wir dürfen hier weil keine anderen Signale die Augen betreffen.
		var registerIsPartOfTeilfahrstrOfZug = CreateFstrRollup(Zug.ActiveTeilfahrstrassen);
		Fahrstr.DoSignal((r1, s1, row, col, ersatzsignal) => Fdl.State.SetSignal(r1, s1, row, col, ersatzsignal),
			regCheck => registerIsPartOfTeilfahrstrOfZug.ContainsKey(regCheck), Strecke.Fahrstrasse.FstrLocate.Free,
			tp => true, UseErsatzsignal);
	}

	/// <summary>
	/// Callers use only the keys of this fresh table.
	/// </summary>
	private Dictionary<KeyValuePair<Strecke, int>, int> CreateFstrRollup(IEnumerable<Strecke.Fahrstrasse> fahrstren)
	{
		var res = new Dictionary<KeyValuePair<Strecke, int>, int>();

		foreach (var fs in fahrstren)
			fs.DoRegister(res, Strecke.Fahrstrasse.FstrLocate.Set);

		return res;
	}

	// enthält Code von ZugFstrEinstellung.StarteEinstellen
	public static void EinstellenRegisterOnly(Strecke.Fahrstrasse fahrstr, Dictionary<KeyValuePair<Strecke, int>, int> refTable)
	{
		// Only refTable changes; train queues and switch or signal states stay untouched.
		foreach (var teilfstr in fahrstr.Teilfahrstrassen)
		{
			teilfstr.DoRegister(refTable, Strecke.Fahrstrasse.FstrLocate.Set);
		}
	}

	public static void AufloesenRegisterOnly(ZugDispoState zug, Dictionary<KeyValuePair<Strecke, int>, int> refTable)
	{
		// Throw out all others
		foreach (var fs in zug.ActiveTeilfahrstrassen)
			fs.DoRegister(refTable, Strecke.Fahrstrasse.FstrLocate.Free);
	}

	/// <summary>
	/// Like AufloesenRegisterOnly, but for the finite queue; neither method dequeues anything.
	/// </summary>
	public static void AufloesenFiniteRegisterOnly(ZugDispoState zug, Dictionary<KeyValuePair<Strecke, int>, int> refTable)
	{
		// Throw out all others
		foreach (var fs in zug.FiniteTeilfahrstrassen)
			fs.DoRegister(refTable, Strecke.Fahrstrasse.FstrLocate.Free);
	}
}
