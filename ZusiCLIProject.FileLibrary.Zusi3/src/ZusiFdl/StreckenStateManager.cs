using ZusiCLIProject.FileLibrary.Common.Boolean;
using ZusiCLIProject.FileLibrary.Common.Ingredients;
using ZusiCLIProject.FileLibrary.Zusi3.Landschaft;
using ZusiCLIProject.FileLibrary.Zusi3.betriebsstelle;
using ZusiCLIProject.FileLibrary.Zusi3.regelwerk;
namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiFdl;
public partial class StreckenStateManager
{
	public StreckenStateManager(ZusiFdl2 fdl2)
	{
		Fdl2 = fdl2;
		AktiveAufloesestellen = new Dictionary<KeyValuePair<Strecke, int>, KeyValuePair<ZugDispoState, Strecke.Fahrstrasse>>();
		RefTable = new Dictionary<KeyValuePair<Strecke, int>, int>();
		RefFiniteRegisters = new Dictionary<KeyValuePair<Strecke, int>, int>();
		EinstellbarValidOccupy = 1;
		EinstellbarValidFree = 1;
		CurrentSignal = new Dictionary<Strecke.Signal, Strecke.Signal.Matrix>();
		CurrentWeiche = new Dictionary<Strecke.Referenz, int>();
	}

	public ZusiFdl2 Fdl2 { get; private set; }

	public Dictionary<KeyValuePair<Strecke, int>, KeyValuePair<ZugDispoState, Strecke.Fahrstrasse>> AktiveAufloesestellen { get; private set; }

	public Dictionary<KeyValuePair<Strecke, int>, int> RefTable { get; private set; }

	public Dictionary<KeyValuePair<Strecke, int>, int> RefFiniteRegisters { get; private set; }

	public int EinstellbarValidOccupy { get; set; }

	public int EinstellbarValidFree { get; set; }

	public Dictionary<Strecke.Signal, Strecke.Signal.Matrix> CurrentSignal { get; private set; }

	private Strecke.Signal.Matrix GetCurrentCell(Strecke.Referenz r1, Strecke.Signal s1)
	{
		// This is useful for animation to start from this position.
		// So we don't care about our current aspect intention, but rather where the target actually is at the time.
		if (CurrentSignal.TryGetValue(s1, out Strecke.Signal.Matrix m1)) return m1;
		return s1.Grundstellung;
	}

	private Strecke.Signal.Matrix GetDesiredCell(Strecke.Referenz r1, Strecke.Signal s1, int? hsigId, int? vsigId, bool ersatzsignal)
	{
		Strecke.Signal.Matrix? m1 = GetCurrentCell(r1, s1);
		// The current cell may not be one of the matrix cells; then a request without a main
		// aspect keeps it unchanged, and otherwise the base position stands in as the starting
		// index.
		int idx = Array.IndexOf(s1.Matrixzellen, m1);
		if (idx < 0)
		{
			if (hsigId == null) return m1;
			idx = Array.IndexOf(s1.Matrixzellen, s1.Grundstellung);
		}
		// The matrix is laid out main aspect by distant aspect: with 4 distant aspects, index 9 is
		// main aspect 2, distant aspect 1.
		int hsigOldId = idx / s1.VsigBegriffeCount;
		int? hsigNewId = hsigId;
		// A null id keeps that half of the current aspect, so only the given part changes.
		if (hsigNewId != null) hsigOldId = (int)hsigNewId;
		int vSigOldId = idx % s1.VsigBegriffeCount;
		int? vSigNewId = vsigId;
		if (vSigNewId != null) vSigOldId = (int)vSigNewId;
		Strecke.Signal.Matrix? m2 = s1.GetZelle(hsigOldId, vSigOldId, ersatzsignal);
		return m2;
	}

	/// <summary>
	/// Both cells are worked out before anything is stored, so this is meant to be called before
	/// SetSignal for the same request.
	/// </summary>
	public TimeSpan GetCurrentAnimationTimeSignal(Strecke.Referenz r1, Strecke.Signal s1, int? hsigId, int? vsigId, bool ersatzsignal)
	{
		// Calculate animation time of all sub-animations
		var longestAnimation = s1.GetAniGeschw(GetCurrentCell(r1, s1), GetDesiredCell(r1, s1, hsigId, vsigId, ersatzsignal));
		// Find, how long the last animation runs
		var longestAnimationTS = new TimeSpan((long)(longestAnimation * 1000L /*milliseconds per second*/ * 1000L /*microseconds per second*/ * 10L /*10 ticks per microsecond*/));
		return longestAnimationTS;
	}

	public void SetSignal(Strecke.Referenz r1, Strecke.Signal s1, int? hsigId, int? vsigId, bool ersatzsignal)
	{
		CurrentSignal[s1] = GetDesiredCell(r1, s1, hsigId, vsigId, ersatzsignal);
	}

	public Dictionary<Strecke.Referenz, int> CurrentWeiche { get; private set; }

	public TimeSpan GetCurrentAnimationTimeWeiche(Strecke.Referenz w1, int stellung)
	{
		// A switch never set here counts as position 0.
		if (!CurrentWeiche.TryGetValue(w1, out int weicheOldstellung)) weicheOldstellung = 0;
		if (weicheOldstellung == stellung) // Same switch, no animation here
		{
			return new TimeSpan();
		}
		// The duration is the slowest signal animation at the switch's destination; with no
		// destination it is zero.
		if (w1.Destination == null) // No animation required if there are no signals...
		{
			return new TimeSpan();
		}

		// Calculate animation time of all sub-animations
		float longestAnimation = 0F;
		foreach (Strecke.Signal s in w1.Destination.Signale)
		{
			longestAnimation = Math.Max(longestAnimation, s.GetAniGeschw());
		}
		// Find, how long the last animation runs
		TimeSpan longestAnimationTS = new TimeSpan((long)(longestAnimation * 1000/*milliseconds per second*/ * 1000/*microseconds per second*/ * 10/*10 ticks per microsecond*/));
		return longestAnimationTS;
	}

	public void SetWeiche(Strecke.Referenz w1, int stellung)
	{
		CurrentWeiche[w1] = stellung;
	}

	public void SetDrehscheibe(Strecke.Element e1, Location green, Location blue)
	{
	}

	public void Schedule(IEnumerable<KeyValuePair<TimeSpan, Action>> actions)
	{
		// All delays in one batch are measured from the same moment, so their relative order is
		// kept.
		DateTime now = ScheduleTimeNow;
		scheduler ??= new List<KeyValuePair<DateTime, Action>>();
		foreach (KeyValuePair<TimeSpan, Action> a in actions)
		{
			scheduler.Add(new KeyValuePair<DateTime, Action>(now.Add(a.Key), a.Value));
		}

		// Resort the scheduled list and reset the time to the next
		Schedule();
	}

	private List<KeyValuePair<DateTime, Action>> scheduler;

	private void Schedule(IEnumerable<KeyValuePair<DateTime, Action>>? actions = null)
	{
		scheduler ??= new List<KeyValuePair<DateTime, Action>>();
		if (actions != null) scheduler.AddRange(actions);
		// Sort by timestamp; OrderBy is stable, so equal timestamps keep their order
		scheduler = scheduler.OrderBy(i => i.Key).ToList();
		// Set timer, if possible
		if (scheduler.Count > 0) SetScheduleTimer(scheduler[0].Key);
		else SkipScheduleTimer();
	}

	private void RunSchedule()
	{
		DateTime now = ScheduleTimeNow;
		if (scheduler == null) return;
		// Each item is removed before it runs, so an action that schedules new work does not see
		// itself again.
		while (scheduler.Count > 0 && scheduler[0].Key <= now)
		{
			KeyValuePair<DateTime, Action> item = scheduler[0];
			scheduler.RemoveAt(0);
			item.Value.Invoke();
		}

		// Reschedule timer
		if (scheduler.Count > 0) SetScheduleTimer(scheduler[0].Key);
		else SkipScheduleTimer();
	}
}
